using System;
using System.Collections.Generic;

namespace Zalrotor.Pos.ViewModel
{
    public class SelectionTileViewModel
    {
        /// <summary>
        /// Shows the items as tiles and gives the Id of the one picked, or null when cancelled;
        /// the program opens its dialog here, a test answers as a cashier would.
        /// </summary>
        public static Func<SelectionTileViewModel, int?> ShowDialog;

        public string Title { get; private set; }
        public List<GenericDisplayable> Items { get; private set; }

        public static int? GetUserSelection(string title, List<GenericDisplayable> items)
        {
            return ShowDialog(new SelectionTileViewModel { Title = title, Items = items });
        }
    }
}
