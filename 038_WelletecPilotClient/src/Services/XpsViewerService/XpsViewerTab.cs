/*
 * Routes viewer commands to the document explorer in the host's active tab. The tab is resolved
 * again on every call, so each command reaches whichever tab is active at that moment. Most
 * members use a null-conditional call, so they silently do nothing when the active content is not
 * a DocumentExplorerViewModel.
 */
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Welletec.Pilot.Client.Services.XpsViewerService
{
    public class XpsViewerTab : IXpsViewerTab
    {
        private readonly TabHostViewModel _tabHostViewModel;

        public XpsViewerTab(TabHostViewModel tabHostViewModel)
        {
            _tabHostViewModel = tabHostViewModel;
        }

        /// <summary>
        /// Unlike the other members this has no null check, so it throws NullReferenceException
        /// when the active content is not a DocumentExplorerViewModel.
        /// </summary>
        public int CurrentPageNumber => GetActiveTab().CurrentPageNumber;

        public void ZoomToElement(Guid id, double scale = 1)
        {
            GetActiveTab()?.ZoomToElement(id, scale);
        }

        public void SubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener)
        {
            GetActiveTab()?.SubscribeLeftMouseClick(leftMouseClickListener);
        }

        public void UnsubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener)
        {
            GetActiveTab()?.UnsubscribeLeftMouseClick(leftMouseClickListener);
        }

        public void SetGraphicLayerElementsVisibility(IList<Guid> elementIds, bool hidden)
        {
            // The list of ids and the hidden flag are passed unchanged to the active explorer.
            GetActiveTab()?.SetGraphicLayerElementsVisibility(elementIds, hidden);
        }

        /// <summary>
        /// The direct cast throws if the active tab is null or is not a FrameworkElement. A
        /// non-TabViewModel data context or other content yields null.
        /// </summary>
        private DocumentExplorerViewModel GetActiveTab() => (((FrameworkElement)_tabHostViewModel.GetActiveTab()).DataContext as TabViewModel)?.ContentViewModel as DocumentExplorerViewModel;

        public void ShowDocument(Guid documentId)
        {
            GetActiveTab()?.ShowDocument(documentId);
        }

        public void SetAnnotationsFilter(string caption, string searchString)
        {
            GetActiveTab()?.SetAnnotationsFilter(caption, searchString);
        }

        public void ZoomToFit(int pageNumber)
        {
            GetActiveTab()?.ZoomToFit(pageNumber);
        }

        public void ZoomIn()
        {
            GetActiveTab()?.ZoomIn();
        }

        public void ZoomOut()
        {
            GetActiveTab()?.ZoomOut();
        }
    }
}
