/*
 * Reads and stores executed transactions in the data file. Writes go through
 * DataFileService.Write, which rereads the file, applies the change and saves it under one lock.
 */
using System.Linq;
using System.Threading.Tasks;
using Zalrotor.Core.Transactions;

namespace Zalrotor.Core.Services
{
    public class TransactionService : DataFileService
    {
        public Task<PosTransaction> GetById(int id)
        {
            return Task.FromResult(Read(x => x.Transactions.FirstOrDefault(t => t.Id == id)));
        }

        /// <summary>
        /// Stores an executed transaction and gives it the next Id.
        /// </summary>
        public Task Add(PosTransaction transaction)
        {
            Write(x =>
            {
                // The highest stored Id plus one: an empty list gives 0 + 1 = 1, and Ids 1, 2 and
                // 5 give 6.
                transaction.Id = x.Transactions.Select(t => t.Id).DefaultIfEmpty().Max() + 1;
                x.Transactions.Add(transaction);
            });
            return Task.CompletedTask;
        }

        public Task SetTransactionExtJson(int id, string json)
        {
            // First throws when no transaction has that Id, so the file is left unwritten.
            Write(x => x.Transactions.First(t => t.Id == id).ExtJson = json);
            return Task.CompletedTask;
        }
    }
}
