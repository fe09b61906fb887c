using System;

namespace Zalrotor.Pos.ViewModel
{
    public class DateInputViewModel
    {
        /// <summary>
        /// Asks for a date and gives it, or null when cancelled; the program opens its dialog
        /// here, a test answers as a cashier would.
        /// </summary>
        public static Func<DateInputViewModel, DateTime?> ShowDialog;

        public string Title { get; private set; }
        public DateTime? Date { get; private set; }
        public DateTime MinDate { get; private set; }

        /// <param name="minDaysFromToday">The earliest day that may be chosen, as days from today.</param>
        public static DateTime? GetDate(string title, DateTime? date, int minDaysFromToday)
        {
            return ShowDialog(new DateInputViewModel { Title = title, Date = date, MinDate = DateTime.Today.AddDays(minDaysFromToday) });
        }
    }
}
