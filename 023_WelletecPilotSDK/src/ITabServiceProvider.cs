/*
 * Controls the client's tab pages. Tabs can be addressed either by title string or by Guid, and
 * overloads exist for both. Because UpdateTabPageTitle can change a title, the Guid from
 * OpenTabPageAndGetId or GetActiveTabPageId is the handle that survives renaming. isInOtherPane
 * defaults to false on the methods that open tabs. The ShowElement overloads open an element by
 * Guid, optionally at a DateTime version and with extra arguments or named string parameters.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Welletec.Pilot.SDK
{
    public interface ITabServiceProvider
    {
        IEnumerable<string> GetTabPageTitles();
        string GetActiveTabPageTitle();
        Guid GetActiveTabPageId();
        void ActivateTabPage(string title);
        void ActivateTabPage(Guid tabId);
        void OpenStandardTab(StandardTabType tabType);
        string OpenNewTabPage(bool isInOtherPane = false);
        void OpenTabPage(string title, FrameworkElement view, bool isInOtherPane = false);
        Guid OpenTabPageAndGetId(string title, FrameworkElement view, bool isInOtherPane = false);
        void CloseTabPage(string title);
        void UpdateTabPageContent(string oldTitle, string newTitle, FrameworkElement view);
        void UpdateActiveTabPageContent(FrameworkElement view);
        void UpdateTabPageContent(Guid tabId, string title, FrameworkElement view);
        void ShowElement(Guid id);
        void ShowElement(Guid id, bool openNewTab);
        void ShowElement(Guid id, DateTime version);
        void ShowElement(Guid id, DateTime version, object[] args);
        void ShowElement(Guid id, DateTime version, Dictionary<string, string> parametrs);
        void UpdateActiveTabPageTitle(string title);
        void UpdateTabPageTitle(Guid tabId, string title);
    }
}
