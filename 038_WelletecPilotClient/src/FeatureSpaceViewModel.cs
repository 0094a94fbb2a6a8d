/*
 * Tab view model that hosts a supplied view for a feature space. Most lifecycle calls are no-ops:
 * clearing is passed to the view, and saving state is passed to a state handler keyed by the tab
 * id. The title is sent to the title provider once at construction and reused by ToString. The tab
 * always closes on reconnect, never refuses to close and never handles navigation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using GuidListS = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.GuidListS;

namespace Welletec.Pilot.Client
{
    internal class FeatureSpaceViewModel : PropertyChangedBase, ITabContentVewModel, ICanClose
    {
        private readonly string _title;
        private readonly Guid _tabId;
        private readonly ITabStateHandler _stateHandler;

        public FeatureSpaceViewModel(FrameworkElement view, string title, Guid tabId, ITitleChangeProvider titleChangeProvider, ITabStateHandler stateHandler)
        {
            View = view;
            _title = title;
            _tabId = tabId;
            _stateHandler = stateHandler;
            // Only the title is supplied; the other two arguments are passed as null.
            titleChangeProvider.ChangeTitle(null, title, null);
        }

        public FrameworkElement View { get; }

        /// <summary>
        /// Only a view that implements ICanClose is cleared; any other view is left untouched.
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

        public bool CloseOnReconnect()
        {
            return true;
        }
        public TabS GetTabState()
        {
            // Returns null when the handler declines to save. Otherwise the single selected object
            // id becomes a one-element selection: a saved id X becomes Selection [X].
            if (_stateHandler.TrySaveTabState(_tabId, out var selectedObjectId, out var tag, out var title))
            {
                return new TabS
                {
                    Selection = GuidListS.FromList(new List<Guid> { selectedObjectId }),
                    TabType = TabType.FeatureSpace,
                    Tag = tag,
                    Title = title
                };
            }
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
            return true;
        }

        public override string ToString()
        {
            // Falls back to the class name when the title is null or empty.
            return !string.IsNullOrEmpty(_title) ? _title : GetType().Name;
        }
    }
}
