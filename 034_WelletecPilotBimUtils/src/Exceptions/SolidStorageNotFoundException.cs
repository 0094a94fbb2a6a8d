/*
 * Carries the Guid of the model part the failure refers to.
 */
using System;

namespace Welletec.Pilot.BimUtils.Exceptions
{
    [Serializable]
    public class SolidStorageNotFoundException : Exception
    {
        public SolidStorageNotFoundException(Guid modelPartId)
        {
            ModelPartId = modelPartId;
        }

        public Guid ModelPartId { get; private set; }
    }
}
