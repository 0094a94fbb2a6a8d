using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// What a restored extension tab shows until its extension gives the content back: the
    /// extensions that save tab states (ITabStateHandler) are asked, once they are loaded, to
    /// restore the saved state into the tab with the given id; the one owning the extension id
    /// puts its view there in place of this one.
    /// </summary>
    internal class ExtensionLoadingTab : ContentControl
    {
        public ExtensionLoadingTab()
        {
            Content = new TextBlock
            {
                Text = VisualElements.Properties.Resources.Loading,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        public void LoadExtensionTab(IViewModelContext viewModelContext, Guid extensionId, string state, Guid tabId)
        {
            var extensions = viewModelContext.ExtensionsObserver;
            if (extensions.IsInitialized)
            {
                Restore(extensions, extensionId, state, tabId);
                return;
            }

            EventHandler onInitialized = null;
            onInitialized = (s, e) =>
            {
                extensions.Initialized -= onInitialized;
                viewModelContext.DialogService.OnUiThread(() => Restore(extensions, extensionId, state, tabId));
            };
            extensions.Initialized += onInitialized;
        }

        private static void Restore(Extensions.IExtensionsObserver extensions, Guid extensionId, string state, Guid tabId)
        {
            extensions.GetService<ITabStateHandler>().Any(h => h.TryAddTabAndRestoreState(extensionId, state, tabId));
        }
    }
}
