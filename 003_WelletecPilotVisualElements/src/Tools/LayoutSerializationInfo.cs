using System;
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.Common;


// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Settings of a visual element's layout, saved under the given unique name. The element is
    /// held weakly, so a stored layout does not keep it alive.
    /// </summary>
    public abstract class LayoutSerializationInfo : ISupportSettingsSerialization
    {
        protected readonly WeakReference _elementRef;

        private readonly string _uniqueName;

        protected LayoutSerializationInfo(string uniqueName, FrameworkElement element)
        {
            _uniqueName = uniqueName;
            _elementRef = new WeakReference(element);
        }

        public FrameworkElement Target
        {
            get { return _elementRef.Target as FrameworkElement; }
        }

        public string UniqueName
        {
            get { return _uniqueName; }
        }

        public virtual void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }
    }
}
