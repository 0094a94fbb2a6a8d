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
            // Commits then disposes each transaction in array order. If one Commit throws, the
            // transactions after it are neither committed nor disposed.
            foreach (ITransaction t in _transactions)
            {
                t.Commit();
                t.Dispose();
            }
        }
    }
}
