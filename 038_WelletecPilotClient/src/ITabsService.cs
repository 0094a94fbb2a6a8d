/*
 * Opens, activates, closes and updates tab pages, which callers address either by title or by the
 * Guid that OpenTabPage returns. A new page goes to the other pane when isInOtherPane is true. The
 * active page can be queried or updated without knowing its title or id.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using StandardTabType = Welletec.Pilot.SDK.StandardTabType;

namespace Welletec.Pilot.Client
{
    public interface ITabsService
    {
        void ShowObject(Guid objectId);
        void AddNewTabForComparing(Tuple<Guid, DateTime?> historyTuple);
        void ActivateTabRelativelyAnother(ITab fromTab, ITab toTab);
        IEnumerable<string> GetTabPageTitles();
        string GetActiveTabPageTitle();
        Guid GetActiveTabId();
        void ActivateTabPage(string title);
        void ActivateTabPage(Guid tabId);
        void OpenStandardTab(StandardTabType tabType);
        string OpenNewTabPage(bool isInOtherPane = false);
        Guid OpenTabPage(string title, FrameworkElement view, bool isInOtherPane = false);
        void CloseTabPage(string title);
        void UpdateTabPageContent(string oldTitle, string newTitle, FrameworkElement view);
        void UpdateTabPageContent(Guid tabId, string title, FrameworkElement view);
        void UpdateActiveTabPageContent(FrameworkElement view);
        void UpdateActiveTabPageTitle(string title);
        void UpdateTabPageTitle(Guid tabId, string title);
    }
}
