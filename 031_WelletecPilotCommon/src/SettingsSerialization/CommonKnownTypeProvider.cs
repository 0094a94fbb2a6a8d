using System;
using System.Collections.Generic;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.SettingsSerialization.Serializable;
using GuidListS = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.GuidListS;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// The types a setting's value may hold besides the property's own type (XmlSerializer must
    /// know them in advance); the libraries above add theirs.
    /// </summary>
    public class CommonKnownTypeProvider
    {
        public virtual IEnumerable<Type> GetKnownTypes()
        {
            return new[]
            {
                typeof(SortStateS),
                typeof(NodeSortStateS),
                typeof(List<NodeSortStateS>),
                typeof(GroupStateS),
                typeof(GuidListS),
                typeof(TabsListS),
                typeof(TaskMessageS),
                typeof(List<TaskMessageS>),
                typeof(ColorS),
                typeof(MarkupPaletteS),
                typeof(ConnectionParams),
                typeof(List<PairS<string, int>>),
                typeof(List<Guid>),
                typeof(List<int>),
                typeof(List<string>)
            };
        }
    }
}
