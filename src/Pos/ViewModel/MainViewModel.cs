using System;
using System.Security.Principal;
using Zalrotor.Core.Definitions;
using Zalrotor.Core.Transactions;

namespace Zalrotor.Pos.ViewModel
{
    /// <summary>
    /// The till's main window: the cashier, the open transaction and what the status line shows.
    /// </summary>
    public class MainViewModel
    {
        private bool _isBusy;
        private string _busyMessage;

        public MainViewModel(IPrincipal principal)
        {
            Principal = principal;
        }

        /// <summary>
        /// Raised when anything shown changes, from worker threads too.
        /// </summary>
        public event Action Changed;
        public event Action<PosTransaction, TransactionResults> OnAfterTransactionExecuted;
        /// <summary>
        /// Raised before a line is removed; the line stays when a handler answers false.
        /// </summary>
        public event Func<PosTransactionArticle, bool> OnArticleRemove;

        public IPrincipal Principal { get; }
        public PosTransaction PosTransaction { get; private set; } = new PosTransaction();
        public string Message { get; private set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; Changed?.Invoke(); }
        }

        public string BusyMessage
        {
            get { return _busyMessage; }
            set { _busyMessage = value; Changed?.Invoke(); }
        }

        public void DisplayMessage(string message)
        {
            Message = message;
            Changed?.Invoke();
        }
    }
}
