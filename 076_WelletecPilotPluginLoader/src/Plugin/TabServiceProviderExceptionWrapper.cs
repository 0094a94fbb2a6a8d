/*
 * A MEF-exported ITabServiceProvider that forwards tab calls to an inner provider and shows plugin
 * errors to the user. When a view is opened or updated, it hooks the view's Dispatcher so later
 * unhandled exceptions appear in a message box and are marked handled. Exceptions thrown by the
 * open or update call itself are shown and then rethrown. ExceptionExtention builds the message
 * box text from the exception's message and stack trace.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Markup;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.Plugin
{
    [Export(typeof(ITabServiceProvider))]
    internal class TabServiceProviderExceptionWrapper : MarshalByRefObject, ITabServiceProvider
    {
        private readonly ITabServiceProvider _tabServiceProvider;

        public TabServiceProviderExceptionWrapper(ITabServiceProvider tabServiceProvider)
        {
            if (tabServiceProvider == null)
            {
                throw new ArgumentNullException("tabServiceProvider");
            }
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

        public void ActivateTabPage(string title)
        {
            _tabServiceProvider.ActivateTabPage(title);
        }

        public string OpenNewTabPage(bool isInOtherPane = false)
        {
            return _tabServiceProvider.OpenNewTabPage(isInOtherPane);
        }

        public void OpenTabPage(string title, FrameworkElement view, bool isInOtherPane = false)
        {
            try
            {
                // The handler is attached before the page opens, so errors raised while the view
                // is first shown are caught too. Each call adds another subscription. If the same
                // handler is attached twice, the first copy shows the box and sets Handled, and
                // the second sees Handled true and stays silent.
                view.Dispatcher.UnhandledException += DispatcherOnUnhandledException;
                _tabServiceProvider.OpenTabPage(title, view, isInOtherPane);
            }
            catch (Exception ex)
            {
                // The user sees the error, then the bare throw rethrows the same exception with
                // its stack trace intact.
                ex.ShowMessageBox();
                throw;
            }
        }

        public void CloseTabPage(string title)
        {
            _tabServiceProvider.CloseTabPage(title);
        }

        public void UpdateTabPageContent(string oldTitle, string newTitle, FrameworkElement view)
        {
            try
            {
                // Attached before the content swap for the same reason as in OpenTabPage, so
                // exceptions from the new view are caught as well.
                view.Dispatcher.UnhandledException += DispatcherOnUnhandledException;
                _tabServiceProvider.UpdateTabPageContent(oldTitle, newTitle, view);
            }
            catch (Exception ex)
            {
                ex.ShowMessageBox();
                throw;
            }
        }

        /// <summary>
        /// Shows a box only when no earlier handler has handled the exception. It then always sets
        /// Handled, which keeps the dispatcher running instead of letting the exception end the
        /// application.
        /// </summary>
        private void DispatcherOnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (!e.Handled)
            {
                e.Exception.ShowMessageBox();
            }
            e.Handled = true;
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public static class ExceptionExtention 
    {
        /// <summary>
        /// The text is the message, a blank line, then the stack trace. For an exception that was
        /// never thrown, StackTrace is null and that line is empty.
        /// </summary>
        public static void ShowMessageBox(this Exception ex)
        {
            var messageBuilder = new System.Text.StringBuilder();
            messageBuilder.AppendLine(ex.Message);
            messageBuilder.AppendLine();
            messageBuilder.AppendLine(ex.StackTrace);
            MessageBox.Show(messageBuilder.ToString(), "Plugin Unhandled Exception");
        }
    }
}
