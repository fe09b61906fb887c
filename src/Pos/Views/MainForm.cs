/*
 * Shows the main view model's open transaction and wires the buttons to its actions. The Changed
 * event, which may fire on worker threads, is marshalled onto the UI thread with BeginInvoke
 * before ShowTransaction redraws the lines, the total and the status line.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using Zalrotor.Pos.ViewModel;

namespace Zalrotor.Pos.Views
{
    /// <summary>
    /// The till's main window: the open transaction's lines and total, a status line and the
    /// command buttons.
    /// </summary>
    public class MainForm : Form
    {
        private readonly MainViewModel _viewModel;
        private readonly ListBox _lines = new ListBox { Dock = DockStyle.Fill };
        private readonly Label _total = new Label { Dock = DockStyle.Bottom, TextAlign = ContentAlignment.MiddleRight };
        private readonly Label _status = new Label { Dock = DockStyle.Bottom };
        private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };

        public MainForm(MainViewModel viewModel, ICommand ticketpark)
        {
            _viewModel = viewModel;
            Text = "Zalrotor";
            Size = new Size(640, 480);
            AddButton("Ticketpark", () => ticketpark.Execute(null));
            AddButton("Pay", viewModel.Pay);
            AddButton("Annul", viewModel.Annul);
            AddButton("Remove", () =>
            {
                // SelectedIndex is -1 when nothing is selected. Rows are built in line order, so
                // the index picks the matching line of the transaction.
                if (_lines.SelectedIndex >= 0)
                {
                    viewModel.Remove(viewModel.PosTransaction.TransactionArticles[_lines.SelectedIndex]);
                }
            });
            AddButton("New sale", viewModel.NewSale);
            Controls.AddRange(new Control[] { _lines, _total, _status, _buttons });
            viewModel.Changed += () =>
            {
                // BeginInvoke throws before the window handle exists, so earlier changes are
                // skipped; the constructor's own ShowTransaction call covers the initial state.
                if (IsHandleCreated)
                {
                    BeginInvoke((Action)ShowTransaction);
                }
            };
            ShowTransaction();
        }

        private void AddButton(string text, Action click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => click();
            _buttons.Controls.Add(button);
        }

        private void ShowTransaction()
        {
            var transaction = _viewModel.PosTransaction;
            var lines = transaction.TransactionArticles;
            _lines.Items.Clear();
            _lines.Items.AddRange(lines.Select(x => (object)$"{x.Title}    {x.Price:0.00}").ToArray());
            // An open sale shows "Total"; once executed it shows, for example, "Paid sale 7:", and
            // an annulation of 7 shows "Annulled sale 7:".
            var state = transaction.Id == 0 ? "Total" : transaction.AnnulationTransactionId.HasValue ? $"Annulled sale {transaction.AnnulationTransactionId}:" : $"Paid sale {transaction.Id}:";
            _total.Text = $"{state} CHF {lines.Sum(x => x.Price):0.00}";
            // A busy message, while set, takes the place of the last message.
            _status.Text = string.IsNullOrEmpty(_viewModel.BusyMessage) ? _viewModel.Message : _viewModel.BusyMessage;
        }
    }
}
