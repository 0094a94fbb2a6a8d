/*
 * Holds whether this database configuration acts as a read-only node; the flag can be set only
 * from within DatabaseConfigurationData or its subclasses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.FileArchives;

namespace Welletec.Pilot.Server
{
    public abstract partial class DatabaseConfigurationData : IDatabaseConfigurationData
    {
        public bool IsReadOnlyNode { get; protected set; }
    }
}
