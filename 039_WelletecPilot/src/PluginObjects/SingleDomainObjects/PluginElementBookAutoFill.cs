/*
 * Settable holder for element-book auto-fill settings: parent type names, value source and trigger
 * type, all null or default until assigned.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration.ElementBook;

namespace Welletec.Pilot.PluginObjects.SingleDomainObjects
{
    using System.Collections.Generic;
    using SDK;

    public class PluginElementBookAutoFill : IElementBookAutoFill
    {
        public List<string> ParentTypeNames { get; set; }

        public AutoFillValueSource ValueSource { get; set; }

        public AutoFillTriggerType TriggerType { get; set; }
    }
}
