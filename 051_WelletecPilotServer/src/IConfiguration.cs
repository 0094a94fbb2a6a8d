/*
 * Exposes a replaceable Configuration object with a Save method, so callers can swap the
 * configuration and then persist it.
 */
using System.Collections.Concurrent;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public interface IConfiguration
    {
        Configuration Configuration { get; set; }
        void Save();
    }
}
