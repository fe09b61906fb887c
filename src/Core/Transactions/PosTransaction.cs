using System.Collections.Generic;
using Zalrotor.Core.Entities;

namespace Zalrotor.Core.Transactions
{
    public class PosTransaction
    {
        /// <summary>
        /// Given by TransactionService when the transaction is executed.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Set on an annulation: the Id of the transaction it annuls.
        /// </summary>
        public int? AnnulationTransactionId { get; set; }
        public string ExtJson { get; set; }
        public List<PosTransactionArticle> TransactionArticles { get; set; } = new List<PosTransactionArticle>();

        public PosTransactionArticle AddArticle(Article article, decimal price)
        {
            var line = new PosTransactionArticle { Price = price };
            line.SetTitle(article.Title);
            TransactionArticles.Add(line);
            return line;
        }
    }
}
