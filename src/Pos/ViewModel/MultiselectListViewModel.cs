using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalrotor.Pos.ViewModel
{
    public class MultiselectListViewModel
    {
        /// <summary>
        /// Lets the quantities of the items be chosen and tells whether they were confirmed; the
        /// program opens its dialog here, a test answers as a cashier would.
        /// </summary>
        public static Func<MultiselectListViewModel, bool> ShowDialog;

        public string Title { get; private set; }
        public List<MultiselectItem> Items { get; private set; }
        public int MaxTotal { get; private set; }

        /// <summary>
        /// Each quantity up to its item's MaxQuantity, and all together up to MaxTotal.
        /// </summary>
        public bool IsValid => Items.All(x => x.SelectedQuantity >= 0 && x.SelectedQuantity <= x.MaxQuantity)
            && Items.Sum(x => x.SelectedQuantity) <= MaxTotal;

        /// <returns>The items with their SelectedQuantity, or null when cancelled.</returns>
        public static List<MultiselectItem> GetUserSelection(string title, List<MultiselectItem> items, int maxTotal)
        {
            var viewModel = new MultiselectListViewModel { Title = title, Items = items, MaxTotal = maxTotal };
            return ShowDialog(viewModel) && viewModel.IsValid ? items : null;
        }
    }
}
