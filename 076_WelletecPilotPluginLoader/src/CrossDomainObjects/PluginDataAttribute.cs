/*
 * Copies the fields of a core NAttribute into a read-only IAttribute. Because it derives from
 * MarshalByRefObject, code in another AppDomain reaches it through a proxy.
 */
using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    internal class PluginDataAttribute : MarshalByRefObject, IAttribute
    {
        /// <summary>
        /// Takes a snapshot at construction, so later changes to the NAttribute are not seen. There
        /// is no null check: a null argument throws NullReferenceException on the first property
        /// read.
        /// </summary>
        public PluginDataAttribute(NAttribute attribute)
        {
            Name = attribute.Name;
            Title = attribute.Title;
            IsObligatory = attribute.Obligatory;
            DisplaySortOrder = attribute.DisplaySortOrder;
            ShowInObjectsExplorer = attribute.ShowInTree;
            IsService = attribute.IsService;
            Configuration = attribute.Configuration;
            DisplayHeight = attribute.DisplayHeight;
        }

        public string Name { get; private set; }
        public string Title { get; private set; }
        public bool IsObligatory { get; private set; }
        public int DisplaySortOrder { get; private set; }
        public bool ShowInObjectsExplorer { get; private set; }
        public bool IsService { get; private set; }
        public string Configuration { get; private set; }
        public int DisplayHeight { get; private set; }
    }
}
