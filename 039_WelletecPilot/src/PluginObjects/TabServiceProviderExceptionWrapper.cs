/*
 * Exported to plugins as their ITabServiceProvider, it wraps a TabServiceProvider and passes every
 * call through, adding error reporting only to the methods that take a view. Those methods attach
 * a handler to the view's Dispatcher before forwarding. If forwarding throws, they show the
 * exception in a message box and rethrow it. The Dispatcher handler shows any unhandled exception
 * on that dispatcher that is not already handled, then marks it handled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [Export(typeof(ITabServiceProvider))]
    public class TabServiceProviderExceptionWrapper : MarshalByRefObject, ITabServiceProvider
    {
        private readonly ITabServiceProvider _tabServiceProvider;

        /// <summary>
        /// The parameter is typed as the concrete TabServiceProvider, so only that class or a
        /// subclass can be wrapped; null is rejected.
        /// </summary>
        public TabServiceProviderExceptionWrapper(TabServiceProvider tabServiceProvider)
        {
            if (tabServiceProvider == null) { throw new ArgumentNullException("tabServiceProvider"); }
            _tabServiceProvider = tabServiceProvider;
        }

        public IEnumerable<string> GetTabPageTitles()
        {
            return _tabServiceProvider.GetTabPageTitles();
        }

        public string GetActiveTabPageTitle()
        {
            return _tabServiceProvider.GetActiveTabPageTitle();
        }

        public Guid GetActiveTabPageId()
        {
            return _tabServiceProvider.GetActiveTabPageId();
        }

        public void ActivateTabPage(string title)
        {
            _tabServiceProvider.ActivateTabPage(title);
        }

        public void ActivateTabPage(Guid tabId)
        {
            _tabServiceProvider.ActivateTabPage(tabId);
        }

        public void OpenStandardTab(StandardTabType tabType)
        {
            _tabServiceProvider.OpenStandardTab(tabType);
        }

        public string OpenNewTabPage(bool isInOtherPane = false)
        {
            return _tabServiceProvider.OpenNewTabPage(isInOtherPane);
        }

        public void OpenTabPage(string title, FrameworkElement view, bool isInOtherPane = false)
        {
            try
            {
                // Subscribing before forwarding means exceptions raised later, while the view runs
                // on its dispatcher, are also reported. Each call adds another subscription, so
                // after several calls the handler runs several times per exception, but the
                // Handled check limits that to one message box. A null view throws here and is
                // reported like any other failure.
                view.Dispatcher.UnhandledException += DispatcherOnUnhandledException;
                _tabServiceProvider.OpenTabPage(title, view, isInOtherPane);
            }
            catch (Exception e)
            {
                e.ShowMessageBox();
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers still see the failure after the message box closes.
                throw;
            }
        }

        public Guid OpenTabPageAndGetId(string title, FrameworkElement view, bool isInOtherPane = false)
        {
            try
            {
                // Follows the same pattern as OpenTabPage, and returns the Guid only when
                // forwarding succeeds.
                view.Dispatcher.UnhandledException += DispatcherOnUnhandledException;
                return _tabServiceProvider.OpenTabPageAndGetId(title, view, isInOtherPane);
            }
            catch (Exception e)
            {
                e.ShowMessageBox();
                throw;
            }
        }

        public void CloseTabPage(string title)
        {
            // Methods without a view forward without catching, so their exceptions reach the
            // caller without a message box.
            _tabServiceProvider.CloseTabPage(title);
        }

        public void UpdateTabPageContent(string oldTitle, string newTitle, FrameworkElement view)
        {
            try
            {
                view.Dispatcher.UnhandledException += DispatcherOnUnhandledException;
                _tabServiceProvider.UpdateTabPageContent(oldTitle, newTitle, view);
            }
            catch (Exception e)
            {
                e.ShowMessageBox();
                throw;
            }
        }

        public void UpdateActiveTabPageContent(FrameworkElement view)
        {
            try
            {
                view.Dispatcher.UnhandledException += DispatcherOnUnhandledException;
                _tabServiceProvider.UpdateActiveTabPageContent(view);
            }
            catch (Exception e)
            {
                e.ShowMessageBox();
                throw;
            }
        }

        public void UpdateTabPageContent(Guid tabId, string title, FrameworkElement view)
        {
            try
            {
                view.Dispatcher.UnhandledException += DispatcherOnUnhandledException;
                _tabServiceProvider.UpdateTabPageContent(tabId, title, view);
            }
            catch (Exception e)
            {
                e.ShowMessageBox();
                throw;
            }
        }

        private void DispatcherOnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Skips the message box when another handler, or an earlier subscription of this same
            // handler, has already handled the exception.
            if (!e.Handled)
            {
                e.Exception.ShowMessageBox();
            }

            // Marking every exception handled stops the dispatcher from treating it as unhandled,
            // so WPF keeps processing instead of ending the application.
            e.Handled = true;
        }

        public void ShowElement(Guid id)
        {
            _tabServiceProvider.ShowElement(id);
        }

        public void ShowElement(Guid id, bool openNewTab)
        {
            _tabServiceProvider.ShowElement(id, openNewTab);
        }

        public void ShowElement(Guid id, DateTime version)
        {
            _tabServiceProvider.ShowElement(id, version);
        }

        public void ShowElement(Guid id, DateTime version, object[] args)
        {
            _tabServiceProvider.ShowElement(id, version, args);
        }

        public void ShowElement(Guid id, DateTime version, Dictionary<string, string> parametrs)
        {
            _tabServiceProvider.ShowElement(id, version, parametrs);
        }

        public void UpdateActiveTabPageTitle(string title)
        {
            _tabServiceProvider.UpdateActiveTabPageTitle(title);
        }

        public void UpdateTabPageTitle(Guid tabId, string title)
        {
            _tabServiceProvider.UpdateTabPageTitle(tabId, title);
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // A null lease keeps this remote reference from expiring while its domain lives.
            return null;
        }
    }

    public static class ExceptionExtension
    {
        /// <summary>
        /// Because MessageBox.Show is modal, this blocks until the user closes the box. The text is
        /// the message, a blank line, then the stack trace, which is empty for an exception that
        /// was never thrown.
        /// </summary>
        public static void ShowMessageBox(this Exception ex)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(ex.Message);
            sb.AppendLine();
            sb.AppendLine(ex.StackTrace);
            MessageBox.Show(sb.ToString(), "Plugin Unhandled Exception");
        }
    }
  
}
