/*
 * Declares a tab that is identified by a Guid and has a title.
 */
using System;

namespace Welletec.Pilot.PluginLoader.ClientHost.TabsExtension
{
    public interface ILinkedTab
    {
        Guid TabId { get; }
        string Title { get; }
    }
}
