/*
 * Holds imported metadata together with its counters. The constructor stores both references as
 * given, with no copy and no null check.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin.ImportExportConfig
{
    internal class ImportConfiguration
    {
        public ImportConfiguration(DMetadata metadata, IEnumerable<DCounter> counters)
        {
            Metadata = metadata;
            Counters = counters;
        }

        public DMetadata Metadata { get; private set; }
        public IEnumerable<DCounter> Counters { get; private set; }
    }
}
