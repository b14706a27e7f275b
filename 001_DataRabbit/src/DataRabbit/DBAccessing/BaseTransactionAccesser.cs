using System.Data;

namespace DataRabbit.DBAccessing
{
    /// <summary>
    /// Base of the accessers that run in the transaction they are given, or without one.
    /// </summary>
    internal abstract class BaseTransactionAccesser : ITransactionAccesser
    {
        protected IDbTransaction transaction;

        protected BaseTransactionAccesser(IDbTransaction transaction)
        {
            this.transaction = transaction;
        }

        public bool InTransaction
        {
            get { return this.transaction != null; }
        }

        public IsolationLevel IsolationLevel
        {
            get { return this.transaction == null ? IsolationLevel.Unspecified : this.transaction.IsolationLevel; }
        }
    }
}
