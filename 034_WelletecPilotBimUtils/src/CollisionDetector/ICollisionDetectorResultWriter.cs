/*
 * Disposable collision writer with relation building and a database transaction that the caller
 * manages.
 */
using System;
using System.Data;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public interface ICollisionDetectorResultWriter : IDisposable
    {
        void InsertOrUpdate(Collision collision);
        void BuildRelations();
        IDbTransaction BeginTransaction();
    }
}
