/*
 * Groups two settable collections of crypto providers, one per provider interface; both stay null
 * until assigned.
 */
using System.Collections.Generic;
using Welletec.Pilot.SDK;
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace Welletec.Pilot.XpsRender.Signatures
{
    public class CryptoProvidersContainer
    {
        public IEnumerable<ICryptoProvider> CryptoProvider { get; set; }
        public IEnumerable<ICryptoProvider2> CryptoProvider2 { get; set; }
    }
}
