/*
 * Base class for settings objects that store the layout of a UI element under a unique name.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    public abstract class LayoutSerializationInfo : ISupportSettingsSerialization, Welletec.Pilot.Common.ISupportSettingsSerialization
    {
        protected readonly WeakReference _elementRef;

        private readonly string _uniqueName;

        protected LayoutSerializationInfo(string uniqueName, FrameworkElement element)
        {
            _uniqueName = uniqueName;
            // The element is held weakly so stored settings do not keep it alive; Target returns
            // null once it has been collected.
            _elementRef = new WeakReference(element);
        }

        public FrameworkElement Target => _elementRef.Target as FrameworkElement;

        public string UniqueName => _uniqueName;

        /// <summary>
        /// Provides no defaults unless a derived class adds them.
        /// </summary>
        public virtual void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }
    }
}
