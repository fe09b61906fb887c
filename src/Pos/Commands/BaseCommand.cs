/*
 * Base for till commands. A subclass implements ExecuteCore and may override DisposeCore. It
 * reaches the open transaction through the shared MainViewModel and logs through a LogManager
 * named after its own concrete type.
 */
using System;
using System.Windows.Input;
using Zalrotor.Core.Helpers;
using Zalrotor.Core.Transactions;
using Zalrotor.Pos.ViewModel;

namespace Zalrotor.Pos.Commands
{
    /// <summary>
    /// Base of the till's commands, which work on the main view model's open transaction.
    /// </summary>
    public abstract class BaseCommand : ICommand, IDisposable
    {
        protected readonly MainViewModel _viewModel;
        protected readonly LogManager log;

        protected BaseCommand(CommandScopes scope, MainViewModel viewModel)
        {
            _viewModel = viewModel;
            // GetType gives the runtime subclass, so log lines name, for example,
            // ConnectTicketparkCommand rather than BaseCommand.
            log = new LogManager(GetType());
        }

        /// <summary>
        /// Read again on each access, so after Pay, Annul or NewSale this is the view model's
        /// current transaction, not the one held at construction.
        /// </summary>
        public PosTransaction PosTransaction => _viewModel.PosTransaction;

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            ExecuteCore(parameter);
        }

        public abstract void ExecuteCore(object parameter);

        public void Dispose()
        {
            DisposeCore();
        }

        public virtual void DisposeCore()
        {
        }
    }
}
