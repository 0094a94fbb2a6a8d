/*
 * Carries the name and new value of one attribute change; both are fixed at construction.
 */
using System;

namespace Welletec.Pilot.PluginLoader.ClientHost.ObjectCard
{
    public class PluginAttributeChangeEventArgs : EventArgs
    {
        public PluginAttributeChangeEventArgs(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public Object Value { get; }
    }
}
