/*
 * Wraps a ready-made view as tab content. Closing and clearing are passed on to the view when it
 * implements ICanClose. Saved state is asked of the extensions' ITabStateHandler services by tab
 * id. The other tab callbacks do nothing or give fixed answers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using GuidListS = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.GuidListS;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Tab that shows a view an extension opened. Its state is what the first extension owning
    /// the tab (ITabStateHandler) saves for it, kept as an Extension tab (the extension's id as
    /// the selection, its state as the tag) and given back to the extensions at the next start.
    /// </summary>
    internal class OpenSpaceViewModel : PropertyChangedBase, ITabContentVewModel, ICanClose
    {
        private readonly string _title;
        private readonly Guid _tabId;
        private readonly IExtensionsObserver _extensionsObserver;

        public OpenSpaceViewModel(FrameworkElement view, string title, Guid tabId, ITitleChangeProvider titleChangeProvider, IExtensionsObserver extensionsObserver)
        {
            View = view;
            _title = title;
            _tabId = tabId;
            _extensionsObserver = extensionsObserver;
            // The title is announced once, when the tab is built; nothing else in this class
            // changes it later.
            titleChangeProvider.ChangeTitle(null, title, null);
        }

        public FrameworkElement View { get; }

        /// <summary>
        /// Only a view that implements ICanClose gets the call; any other view is left alone.
        /// </summary>
        public void Clear(bool isClose = false)
        {
            (View as ICanClose)?.Clear(isClose);
        }

        public void NotifyOrgUnitChanged()
        {
        }

        public void OnLocationChanged()
        {
        }

        public void Reconnect(IContextWrapper context, IMultiSelectManager multiSelectManager)
        {
        }

        /// <summary>
        /// Reconnect restores nothing, so the tab asks to be closed rather than kept.
        /// </summary>
        public bool CloseOnReconnect()
        {
            return true;
        }

        public TabS GetTabState()
        {
            // Handlers are tried in the order the observer returns them. The first one that claims
            // this tab id wins, and the rest are not asked.
            foreach (var handler in _extensionsObserver.GetService<ITabStateHandler>())
            {
                if (handler.TrySaveTabState(_tabId, out var extensionId, out var state, out var title))
                {
                    return new TabS
                    {
                        Selection = GuidListS.FromList(new List<Guid> { extensionId }),
                        TabType = TabType.Extension,
                        Tag = state,
                        Title = title
                    };
                }
            }
            // Null when no handler claims this tab id.
            return null;
        }

        public void ApplyTabState(TabS state) { }

        public bool NavigateTo(NavigationTarget navigationTarget)
        {
            return false;
        }

        public void SetIsActive(bool isActive)
        {
        }

        public bool CanClose(Action bringIntoView)
        {
            // A view that doesn't implement ICanClose never blocks closing.
            return (View as ICanClose)?.CanClose(bringIntoView) ?? true;
        }

        public override string ToString()
        {
            // Falls back to the class name when the title is null or empty.
            return !string.IsNullOrEmpty(_title) ? _title : GetType().Name;
        }
    }
}
