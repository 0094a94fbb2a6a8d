/*
 * Adds tabs that have a WPF view under an id, lists the tabs and removes them by id.
 */
using System;
using System.Windows;

namespace Welletec.Pilot.SDK.Tabs
{
    public interface ITabsBuilder
    {
        void AddTab(Guid id, string title, FrameworkElement view);
        ITab[] GetTabs();
        void RemoveTab(Guid id);
    }
}
