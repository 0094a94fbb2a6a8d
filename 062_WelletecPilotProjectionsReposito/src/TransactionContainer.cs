/*
 * Pairs a transaction changeset with the time of its last apply and exposes both as read-only
 * values.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class TransactionContainer
    {
        /// <summary>
        /// Builds a new instance on every read, with a null changeset and a default timestamp
        /// (DateTime.MinValue).
        /// </summary>
        public static TransactionContainer Empty => new TransactionContainer();

        private DateTime _lastApplyTimestamp;
        private TransactionChangeset _transactionChangeset;

        private TransactionContainer()
        {
        }

        public TransactionContainer(TransactionChangeset transactionChangeset, DateTime lastApplyTimestamp)
        {
            _lastApplyTimestamp = lastApplyTimestamp;
            _transactionChangeset = transactionChangeset;
        }

        public DateTime LastApplyTimestamp => _lastApplyTimestamp;
        public TransactionChangeset TransactionChangeset => _transactionChangeset;
    }
}
