/*
 * Describes a reference book configuration: source id, allowed element type names, editor type and
 * kind, value list, string format, and flags for editing, link creation and multiple selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginReferenceBookConfiguration : MarshalByRefObject, IReferenceBookConfiguration
    {
        public Guid Source { get; set; }
        public IEnumerable<string> ElementsTypes { get; set; }
        public bool IsEditable { get; set; }
        public bool CreateLink { get; set; }
        public string StringFormat { get; set; }
        public RefBookEditorType EditorType { get; set; }
        public RefBookKind Kind { get; set; }
        public IEnumerable<string> Values { get; set; }
        public bool AllowMultiSelect { get; set; }
    }
}
