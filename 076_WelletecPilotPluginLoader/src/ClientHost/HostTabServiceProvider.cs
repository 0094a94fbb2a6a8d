/*
 * Bridges an add-in's tab and navigation calls to the client's ITabsService and INavigation. Tab
 * members forward directly, except that views arriving as INativeHandleContract are first turned
 * into WPF FrameworkElements. If that conversion throws, a warning panel is used instead, so the
 * tab still opens or updates. The ShowElement overloads map onto INavigation.ShowObject with the
 * same arguments. The static GetExtensionView helper lets a caller swap a hosted view whose native
 * handle is zero while it has height for a similar warning panel.
 */
namespace Welletec.Pilot.PluginLoader.ClientHost
{
    using Client;
    using ProjectionsRepository;
    using System;
    using System.AddIn.Contract;
    using System.AddIn.Pipeline;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Interop;
    using Theme;
    using Theme.Controls;
    using VisualElements.Properties;
    using PluginObjects;

    public class HostTabServiceProvider : ITabServiceProviderCrossDomain, IDisposable
    {
        private readonly ITabsService _tabsService;
        private readonly INavigation _navigation;

        public HostTabServiceProvider(ITabsService tabsService, INavigation navigation)
        {
            _tabsService = tabsService ?? throw new ArgumentNullException(nameof(tabsService));
            // A null navigation is rejected too, here with an ArgumentException that carries the
            // parameter name as its message.
            _navigation = navigation ?? throw new ArgumentException(nameof(navigation));
        }

        public List<string> GetTabPageTitles()
        {
            // ToList copies the titles into a new List on each call, so the returned list is
            // separate from the tabs service's sequence.
            return _tabsService.GetTabPageTitles().ToList();
        }

        public string GetActiveTabPageTitle()
        {
            return _tabsService.GetActiveTabPageTitle();
        }

        public Guid GetActiveTabPageId()
        {
            return _tabsService.GetActiveTabId();
        }

        public void ActivateTabPage(string title)
        {
            _tabsService.ActivateTabPage(title);
        }

        public void ActivateTabPage(Guid tabId)
        {
            _tabsService.ActivateTabPage(tabId);
        }

        public void OpenStandardTab(SDK.StandardTabType tabType)
        {
            _tabsService.OpenStandardTab(tabType);
        }

        public string OpenNewTabPage(bool isInOtherPane = false)
        {
            return _tabsService.OpenNewTabPage(isInOtherPane);
        }

        /// <summary>
        /// The element passed to the tabs service may be the error panel from GetFrameworkElement,
        /// so a view that fails to convert still produces a tab and a Guid.
        /// </summary>
        public Guid OpenTabPage(string title, INativeHandleContract view, bool isInOtherPane = false)
        {
            var element = GetFrameworkElement(view);
            return _tabsService.OpenTabPage(title, element, isInOtherPane);
        }

        public void CloseTabPage(string title)
        {
            _tabsService.CloseTabPage(title);
        }

        /// <summary>
        /// Converts the view the same way as OpenTabPage before the tab content is replaced.
        /// </summary>
        public void UpdateTabPageContent(string oldTitle, string newTitle, INativeHandleContract view)
        {
            var element = GetFrameworkElement(view);
            _tabsService.UpdateTabPageContent(oldTitle, newTitle, element);
        }

        public void UpdateTabPageContent(Guid tabId, string title, INativeHandleContract view)
        {
            var element = GetFrameworkElement(view);
            _tabsService.UpdateTabPageContent(tabId, title, element);
        }

        public void UpdateActiveTabPageContent(INativeHandleContract nativeHandle)
        {
            var element = GetFrameworkElement(nativeHandle);
            _tabsService.UpdateActiveTabPageContent(element);
        }

        /// <summary>
        /// The ShowElement overloads differ only in which ShowObject overload they reach; no tab
        /// handling happens here.
        /// </summary>
        public void ShowElement(Guid id)
        {
            _navigation.ShowObject(id);
        }

        public void ShowElement(Guid id, bool openNewTab)
        {
            _navigation.ShowObject(id, openNewTab);
        }

        public void ShowElement(Guid id, DateTime version)
        {
            _navigation.ShowObject(id, version);
        }

        public void ShowElement(Guid id, DateTime version, object[] args)
        {
            _navigation.ShowObject(id, version, args);
        }

        public void ShowElement(Guid id, DateTime version, Dictionary<string, string> parameters)
        {
            _navigation.ShowObject(id, version, parameters);
        }

        public void UpdateActiveTabPageTitle(string title)
        {
            _tabsService.UpdateActiveTabPageTitle(title);
        }

        public void UpdateTabPageTitle(Guid tabId, string title)
        {
            _tabsService.UpdateTabPageTitle(tabId, title);
        }

        /// <summary>
        /// Cases: a view that is not an HwndHost, or an HwndHost with a non-zero Handle, is
        /// returned unchanged. An HwndHost with a zero Handle and an ActualHeight of 0 is also
        /// returned unchanged. Only a zero Handle with a positive height, for example 300, produces
        /// the unloaded-extension warning.
        /// </summary>
        public static FrameworkElement GetExtensionView(FrameworkElement view)
        {
            var host = view as HwndHost;
            if (host == null)
            {
                return view;
            }

            if (host.Handle != IntPtr.Zero)
            {
                return view;
            }

            if (host.Handle == IntPtr.Zero &&
                view.ActualHeight <= 0)
            {
                return view;
            }

            return GetErrorView(Resources.ExtensionUnloadedMessage);
        }

        /// <summary>
        /// Builds a centered warning InfoPanel; a new one is created on every call, so no panel is
        /// shared between tabs.
        /// </summary>
        private static FrameworkElement GetErrorView(string message)
        {
            var view = new InfoPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Content = message,
                Kind = InfoPanelKind.Warning
            };

            return view;
        }

        public static FrameworkElement GetFrameworkElement(INativeHandleContract view)
        {
            try
            {
                // Any exception from the adapter, whatever its type, is swallowed and its details
                // are discarded; the user sees only ExtensionExceptionMessage.
                return FrameworkElementAdapters.ContractToViewAdapter(view);
            }
            catch (Exception)
            {
                return GetErrorView(Resources.ExtensionExceptionMessage);
            }
        }

        /// <summary>
        /// Empty; the tabs service and navigation are not disposed here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
