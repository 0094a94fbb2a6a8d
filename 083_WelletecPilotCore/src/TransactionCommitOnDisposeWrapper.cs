using System;

namespace Welletec.Pilot.Core
{ 
    public class TransactionCommitOnDisposeWrapper : IDisposable
    {
        readonly ITransaction[] _transactions;
        public TransactionCommitOnDisposeWrapper(params ITransaction[] transactions)
        {
            _transactions = transactions;
        }

        public void Dispose()
        {
            // Commits each transaction in array order. If one Commit throws, the transactions after
            // it are not committed; all of them are still disposed, so none stays open.
            try
            {
                foreach (ITransaction t in _transactions)
                    t.Commit();
            }
            finally
            {
                foreach (ITransaction t in _transactions)
                    t.Dispose();
            }
        }
    }
}
