/*
 * Disposable writer that takes check results keyed by a check string, plus a relation-building
 * step.
 */
using System;

namespace Welletec.Pilot.BimUtils.BimModelChecker
{
    public interface IBimModelCheckWriter : IDisposable
    {
        void InsertOrUpdate(String check, IBimModelCheckResult result);
        void BuildRelations();
    }
}
