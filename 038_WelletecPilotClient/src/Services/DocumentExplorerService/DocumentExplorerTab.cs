/*
 * Forwards document-preview refreshes to whichever explorer tab is active when called.
 */
using System.Windows;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.Client.Services.DocumentExplorerService
{
    public class DocumentExplorerTab : IDocumentExplorerTab
    {
        private readonly TabHostViewModel _tabHostViewModel;

        public DocumentExplorerTab(TabHostViewModel tabHostViewModel)
        {
            _tabHostViewModel = tabHostViewModel;
        }

        public void UpdateDocumentPreview()
        {
            GetActiveTab()?.UpdateDocumentPreview();
        }

        /// <summary>
        /// The active tab is cast directly, so a null tab or one that is not a FrameworkElement
        /// throws. Other data contexts or content yield null, and the update is then skipped.
        /// </summary>
        private IDocumentExplorerTab GetActiveTab() => (((FrameworkElement)_tabHostViewModel.GetActiveTab()).DataContext as TabViewModel)?.ContentViewModel as DocumentExplorerViewModel;
    }
}
