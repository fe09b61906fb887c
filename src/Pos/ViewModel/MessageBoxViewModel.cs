using System;

namespace Zalrotor.Pos.ViewModel
{
    public class MessageBoxViewModel
    {
        /// <summary>
        /// Shows the message and gives the answer; the program opens its dialog here, a test
        /// answers as a cashier would.
        /// </summary>
        public static Func<MessageBoxViewModel, bool> ShowDialog;

        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool AsksYesNo { get; private set; }

        public static void Show(string message)
        {
            Show(null, message, false);
        }

        /// <returns>Whether the answer was yes.</returns>
        public static bool Show(string title, string message, bool asksYesNo)
        {
            return ShowDialog(new MessageBoxViewModel { Title = title, Message = message, AsksYesNo = asksYesNo });
        }
    }
}
