/*
 * Outcome passed to listeners once a transaction has been executed.
 */
namespace Zalrotor.Core.Definitions
{
    public enum TransactionResults
    {
        Success
    }
}
