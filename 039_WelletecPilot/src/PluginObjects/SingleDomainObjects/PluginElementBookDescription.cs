/*
 * Plain settable record of how an element book is described, with no logic of its own; Source
 * starts as Guid.Empty, ElementsTypes and StringFormat as null, and every flag as false.
 */
namespace Welletec.Pilot.PluginObjects.SingleDomainObjects
{
    using System;
    using System.Collections.Generic;
    using SDK;

    public class PluginElementBookDescription : IElementBookDescription
    {
        public Guid Source { get; set; }

        public List<string> ElementsTypes { get; set; }

        public bool AllowMultiSelect { get; set; }

        public string StringFormat { get; set; }

        public bool ShowInListView { get; set; }

        public bool EnablePopupCommands { get; set; }

        public bool CreateLink { get; set; }

        public bool AutoFill { get; set; }
    }
}
