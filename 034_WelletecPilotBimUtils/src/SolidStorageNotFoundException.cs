/*
 * Exception that records the Guid of a model part, exposed through ModelPartId.
 */
using System;

namespace Welletec.Pilot.BimUtils
{
    [Serializable]
    public class SolidStorageNotFoundException : Exception
    {
        /// <summary>
        /// The base exception keeps its default message.
        /// </summary>
        public SolidStorageNotFoundException(Guid modelPartId)
        {
            ModelPartId = modelPartId;
        }

        public Guid ModelPartId { get; private set; }
    }
}
