/*
 * A settable type description passed by reference across application domains. Attributes and
 * DisplayAttributes are separate properties, so nothing makes DisplayAttributes a subset of
 * Attributes. Children lists child types as int ids, and StateMachineId and Configuration are
 * stored as set with no link between them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.SDK;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public class PluginDataType : MarshalByRefObject, IType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public int Sort { get; set; }
        public bool HasFiles { get; set; }
        public ReadOnlyCollection<int> Children { get; set; }
        public ReadOnlyCollection<IAttribute> Attributes { get; set; }
        public IEnumerable<IAttribute> DisplayAttributes { get; set; }
        public byte[] SvgIcon { get; set; }
        public bool IsMountable { get; set; }
        public TypeKind Kind { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsService { get; set; }
        public bool IsProject { get; set; }
        public bool IsVisibleOnStorage { get; set; }
        public string Configuration { get; set; }
        public Guid StateMachineId { get; set; }
    }
}
