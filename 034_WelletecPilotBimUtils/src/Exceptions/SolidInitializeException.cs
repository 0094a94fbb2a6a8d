/*
 * Carries the Guid of the model part the failure refers to.
 */
using System;

namespace Welletec.Pilot.BimUtils.Exceptions
{
    public class SolidInitializeException : Exception
    {
        public Guid ModelPartId { get; private set; }

        public SolidInitializeException(Guid modelPartId)
        {
            ModelPartId = modelPartId;
        }
    }
}
