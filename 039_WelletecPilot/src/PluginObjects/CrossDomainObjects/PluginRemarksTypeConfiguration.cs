/*
 * Lists configured remark kinds. Kinds starts as an empty list, so it is not null unless it is set
 * to null.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginRemarksTypeConfiguration : MarshalByRefObject, IRemarksConfiguration
    {
        public IList<RemarkKind> Kinds { get; set; } = new List<RemarkKind>();

    }
}
