using System;
using System.IO;
using System.Security.Principal;
using System.Windows.Forms;
using Zalrotor.Core.Services;
using Zalrotor.Pos.Extension.Ticketpark;
using Zalrotor.Pos.ViewModel;
using Zalrotor.Pos.Views;

namespace Zalrotor.Pos
{
    public static class Program
    {
        /// <param name="args">The data file's path; the shipped data.json when none.</param>
        [STAThread]
        public static void Main(string[] args)
        {
            var command = StartTill(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), out var viewModel);
            Application.EnableVisualStyles();
            Dialogs.Register();
            Application.Run(new MainForm(viewModel, command));
        }

        /// <summary>
        /// Sets the data file for the services and makes the cashier's till with its Ticketpark
        /// command.
        /// </summary>
        public static ConnectTicketparkCommand StartTill(string dataFile, out MainViewModel viewModel)
        {
            DataFileService.DataFilePath = dataFile;
            viewModel = new MainViewModel(new GenericPrincipal(new GenericIdentity("cashier"), new string[0]));
            return new ConnectTicketparkCommand(viewModel);
        }
    }
}
