/*
 * A settable signature request passed by reference across application domains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.SDK;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public class PluginDataSignatureRequest : MarshalByRefObject, ISignatureRequest
    {
        public Guid Id { get; set; }

        [Obsolete]
        public Guid DatabaseId { get; set; }

        public int PositionId { get; set; }

        public string Role { get; set; }
        
        /// <summary>
        /// Returns the last entry of Signs, or null when Signs is empty, and throws if Signs itself
        /// is null. For example, Signs of [a, b] gives b.
        /// </summary>
        public string Sign => Signs.LastOrDefault();
        
        public IReadOnlyList<string> Signs { get; set; }
        public string PublicKeyOid { get; set; }
        public CadesType LastSignCadesType { get; set; }
        public bool IsAdvancementRequired { get; set; }
        public string RequestedSigner { get; set; }
        public bool IsAdditional { get; set; }
        public Guid ObjectId { get; set; }
    }
}
