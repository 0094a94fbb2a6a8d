/*
 * Extends the base known-type list with the MyAdmin types UpdateServerParams and
 * ExportedItemsFilterSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.MyAdmin.ImportExportConfig;
using Welletec.Pilot.MyAdmin.PilotUpdate;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.Tools
{
    internal class MyAdminKnownTypeProvider : VisualElementsKnownTypeProvider
    {
        public override IEnumerable<Type> GetKnownTypes()
        {
            // Union removes duplicates, so a type already in the base list appears only once.
            return base.GetKnownTypes().Union(new[]
            {
                typeof(UpdateServerParams),
                typeof(ExportedItemsFilterSettings)
            });
        }
    }
}
