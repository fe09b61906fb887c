/*
 * Binds the view models' static ShowDialog hooks to Windows Forms dialogs; Register must run
 * before any view model asks for input, since calling a null hook throws. Each dialog builds a
 * content control and passes it to ShowForm with a check that decides whether OK may close. It
 * then turns the modal result into the view model's answer, while the controls write choices back
 * through closures.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zalrotor.Pos.ViewModel;

namespace Zalrotor.Pos.Views
{
    /// <summary>
    /// The Windows Forms views of the dialog view models, one small form a dialog.
    /// </summary>
    public static class Dialogs
    {
        public static void Register()
        {
            // Only Yes counts as true, so a box with only OK always gives false.
            MessageBoxViewModel.ShowDialog = x => MessageBox.Show(x.Message, x.Title ?? "Zalrotor", x.AsksYesNo ? MessageBoxButtons.YesNo : MessageBoxButtons.OK) == DialogResult.Yes;
            DateInputViewModel.ShowDialog = DateInput;
            SelectionTileViewModel.ShowDialog = SelectionTiles;
            MultiselectListViewModel.ShowDialog = MultiselectList;
        }

        /// <summary>
        /// Shows the content above OK and Cancel; OK closes only when canClose allows it.
        /// </summary>
        private static bool ShowForm(string title, Control content, Func<bool> canClose)
        {
            using (var form = new Form { Text = title, Size = new Size(520, 400), StartPosition = FormStartPosition.CenterParent })
            {
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
                buttons.Controls.AddRange(new Control[] { cancel, ok });
                content.Dock = DockStyle.Fill;
                // The content is added first so that docking lays out the bottom buttons before
                // the fill, leaving the content the area above them.
                form.Controls.AddRange(new[] { content, buttons });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                // Closing by OK is cancelled while canClose answers false, which keeps the dialog
                // open; Cancel, Escape and the close box still close it.
                form.FormClosing += (s, e) => e.Cancel = form.DialogResult == DialogResult.OK && !canClose();
                return form.ShowDialog() == DialogResult.OK;
            }
        }

        private static DateTime? DateInput(DateInputViewModel viewModel)
        {
            var picker = new DateTimePicker { MinDate = viewModel.MinDate, Value = viewModel.Date ?? viewModel.MinDate };
            return ShowForm(viewModel.Title, picker, () => true) ? picker.Value.Date : (DateTime?)null;
        }

        private static int? SelectionTiles(SelectionTileViewModel viewModel)
        {
            int? selected = null;
            var tiles = new FlowLayoutPanel { AutoScroll = true };
            foreach (var item in viewModel.Items)
            {
                var tile = new Button { Text = item.Title, Size = new Size(150, 80) };
                tile.Click += (s, e) =>
                {
                    selected = item.Id;
                    // Setting the form's DialogResult closes the modal form as OK at once, so one
                    // tile click both picks and confirms.
                    tile.FindForm().DialogResult = DialogResult.OK;
                };
                tiles.Controls.Add(tile);
            }
            return ShowForm(viewModel.Title, tiles, () => selected.HasValue) ? selected : null;
        }

        private static bool MultiselectList(MultiselectListViewModel viewModel)
        {
            var list = new TableLayoutPanel { ColumnCount = 2, AutoScroll = true };
            foreach (var item in viewModel.Items)
            {
                // Maximum is set before Value, since a Value above Maximum throws. Each change is
                // copied into the item at once, so after a cancel the items keep the edited
                // quantities.
                var quantity = new NumericUpDown { Maximum = item.MaxQuantity, Value = item.SelectedQuantity };
                quantity.ValueChanged += (s, e) => item.SelectedQuantity = (int)quantity.Value;
                list.Controls.Add(new Label { Text = $"{item.Title}  {item.Description}", AutoSize = true });
                list.Controls.Add(quantity);
            }
            // OK stays blocked while IsValid fails, for example with quantities 2 and 2 and a
            // MaxTotal of 3.
            return ShowForm($"{viewModel.Title} (max. {viewModel.MaxTotal})", list, () => viewModel.IsValid);
        }
    }
}
