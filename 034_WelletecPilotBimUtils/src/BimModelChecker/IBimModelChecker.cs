/*
 * Runs a model check for an object, user and operation id, and requests cancellation by that
 * operation id.
 */
using System;

namespace Welletec.Pilot.BimUtils.BimModelChecker
{
    public interface IBimModelChecker
    {
        void CheckModel(Guid objectId, int startedByUserId, Guid operationId);
        void RequestCancelProcessing(Guid operationId);
    }
}
