using System;
using System.Security.Principal;
using Zalrotor.Core.Definitions;
using Zalrotor.Core.Services;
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

        /// <summary>
        /// Executes the open transaction. It stays the open one, shown as paid, until NewSale.
        /// </summary>
        public void Pay()
        {
            if (PosTransaction.Id == 0)
            {
                Execute(PosTransaction);
            }
        }

        /// <summary>
        /// Executes the annulation of the paid transaction shown: its lines with the price negated.
        /// </summary>
        public void Annul()
        {
            if (PosTransaction.Id == 0 || PosTransaction.AnnulationTransactionId.HasValue)
            {
                return;
            }
            var annulation = new PosTransaction { AnnulationTransactionId = PosTransaction.Id };
            foreach (var line in PosTransaction.TransactionArticles)
            {
                var negated = new PosTransactionArticle { Price = -line.Price };
                negated.SetTitle(line.Title);
                annulation.TransactionArticles.Add(negated);
            }
            Execute(annulation);
        }

        /// <summary>
        /// Removes a line of the open sale, unless a handler of OnArticleRemove answers false.
        /// </summary>
        public void Remove(PosTransactionArticle line)
        {
            if (PosTransaction.Id == 0 && (OnArticleRemove == null || OnArticleRemove(line)))
            {
                PosTransaction.TransactionArticles.Remove(line);
                Changed?.Invoke();
            }
        }

        public void NewSale()
        {
            PosTransaction = new PosTransaction();
            Changed?.Invoke();
        }

        /// <summary>
        /// Stores the transaction, which gives it its Id, and makes it the one shown before the
        /// listeners hear of it.
        /// </summary>
        private void Execute(PosTransaction transaction)
        {
            using (var service = new TransactionService())
            {
                service.Add(transaction).Wait();
            }
            PosTransaction = transaction;
            Changed?.Invoke();
            OnAfterTransactionExecuted?.Invoke(transaction, TransactionResults.Success);
        }
    }
}
