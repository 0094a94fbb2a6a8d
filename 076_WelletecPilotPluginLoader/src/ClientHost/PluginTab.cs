/*
 * A plain ITab that holds a settable Id and Title and has no behavior.
 */
using System;
using Welletec.Pilot.SDK.Tabs;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    class PluginTab : ITab
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
    }
}
