/*
 * Snapshots a core NSignature into a read-only ISignature that is proxied across AppDomains.
 * PluginDataFile creates one of these for each signature of a file.
 */
using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    internal class PluginDataSignature : MarshalByRefObject, ISignature
    {
        /// <summary>
        /// Throws ArgumentNullException for a null signature. The six values are assigned only here
        /// and do not change afterwards.
        /// </summary>
        public PluginDataSignature(NSignature signature)
        {
            if (signature == null)
            {
                throw new ArgumentNullException("signature");
            }
            Id = signature.Id;
            DatabaseId = signature.DatabaseId;
            PositionId = signature.PositionId;
            Role = signature.Role;
            Sign = signature.Sign;
            RequestedSigner = signature.RequestedSigner;
        }

        public Guid Id { get; private set; }
        public Guid DatabaseId { get; private set; }
        public int PositionId { get; private set; }
        public string Role { get; private set; }
        public string Sign { get; private set; }
        public string RequestedSigner { get; private set; }
    }
}
