/*
 * Keeps one report content object at a time for the selected list node. List selection and report
 * storage changes rebuild it through the report extension. A pending navigation target either goes
 * to the shown content or rides into the next build. A content can hand over to a successor
 * through OnNewReportContent. Every change passes through the Content setter, which unhooks and
 * disposes the old object and hooks the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.Reports;
using Welletec.Pilot.Client.Reports.ReportPreview.ReportContentView;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.Reports.ReportPreview
{
    /// <summary>
    /// Right pane of the reports tab: the content the report extensions give for the report selected
    /// in the list. A content may replace itself (OnNewReportContent); a replaced content is disposed.
    /// </summary>
    internal class ReportContentViewModel : PropertyChangedBase, IDisposable
    {
        private readonly IObjectListViewerViewModel _objectList;
        private readonly IReportExtension2 _reportExtension;
        private readonly IReportStorage _reportStorage;
        private object _content;
        private NavigationTarget _navigationTarget;
        /// <summary>
        /// Id of the node the shown content belongs to; the Content setter resets it to Guid.Empty
        /// when content changes to null.
        /// </summary>
        private Guid _reportId;

        public ReportContentViewModel(IObjectListViewerViewModel objectList, IReportExtension2 reportExtension, IReportStorage reportStorage)
        {
            _objectList = objectList;
            _reportExtension = reportExtension;
            _reportStorage = reportStorage;
            _objectList.SelectedNodesChanged += OnSelectedNodesChanged;
            if (_reportStorage != null)
                _reportStorage.Changed += OnReportStorageChanged;
        }

        public object Content
        {
            get { return _content; }
            set
            {
                // Without this check, assigning the current content again would dispose it in
                // Detach and then reattach the disposed object.
                if (ReferenceEquals(_content, value))
                    return;
                Detach(_content);
                _content = value;
                Attach(_content);
                if (_content == null)
                    _reportId = Guid.Empty;
                NotifyOfPropertyChange(nameof(Content));
            }
        }

        /// <summary>
        /// The target's arguments are passed to the report of the target's object: at once when it is
        /// shown, else when the list selects it.
        /// </summary>
        public NavigationTarget NavigationTarget
        {
            get { return _navigationTarget; }
            set
            {
                _navigationTarget = value;
                if (value != null && value.ObjectId == _reportId && _content != null)
                {
                    BuildReportFor(value.Args);
                    // Cleared after use so the arguments are applied only once.
                    _navigationTarget = null;
                }
            }
        }

        public bool CanClose(Action bringIntoView, bool silently)
        {
            // IReportContent2 is tested first, so a content implementing both interfaces answers
            // through it. With neither interface, closing is never blocked.
            if (_content is IReportContent2 content2)
                return content2.CanClose(bringIntoView, silently);
            if (_content is IReportContent content)
                return content.CanClose(bringIntoView, silently);
            return true;
        }

        /// <summary>
        /// Rebuilds from the list's current selection, not from e.DataObject; the old content is
        /// disposed through the Content setter.
        /// </summary>
        private void OnReportStorageChanged(object sender, ReportStorageChangedEventArgs e)
        {
            // The shown report is built again from its stored data.
            if (_reportId != Guid.Empty && e.DataObject != null && e.DataObject.Id == _reportId)
                ShowSelected();
        }

        public void Dispose()
        {
            _objectList.SelectedNodesChanged -= OnSelectedNodesChanged;
            if (_reportStorage != null)
                _reportStorage.Changed -= OnReportStorageChanged;
            Content = null;
        }

        private void OnSelectedNodesChanged(object sender, SelectedNodesChangedEventArgs e)
        {
            ShowSelected();
        }

        private void ShowSelected()
        {
            var node = _objectList.SelectedNode as IObjectNodeViewModel;
            // Nodes whose type has no files get no preview.
            if (node == null || !node.Type.HasFiles)
            {
                Content = null;
                return;
            }

            var args = new object[0];
            // A stored target for this node is consumed here. Its arguments, or an empty array
            // when it has none, go into the preview parameters. The target is then cleared so
            // later rebuilds don't reuse them.
            if (_navigationTarget != null && _navigationTarget.ObjectId == node.Id)
            {
                args = _navigationTarget.Args ?? args;
                _navigationTarget = null;
            }

            var parameters = new ReportPreviewParameters
            {
                ReportNode = DataObjects.Create(node.StorageItem),
                Args = args
            };
            var content = _reportExtension.GetReportPreview(parameters);
            Content = content;
            // Set after Content, because the setter resets the id to Guid.Empty when the extension
            // returns null. The id therefore names the node even when no content came back.
            _reportId = node.Id;
        }

        private void BuildReportFor(object[] args)
        {
            if (_content is IReportContent2 content2)
                content2.BuildReportFor(args);
            else if (_content is IReportContent content)
                content.BuildReportFor(args);
        }

        private void Attach(object content)
        {
            if (content is IReportContent2 content2)
                content2.OnNewReportContent += OnNewReportContent;
            else if (content is IReportContent content1)
                content1.OnNewReportContent += OnNewReportContent;
        }

        /// <summary>
        /// The dispose at the end runs for any object, so every replaced content is disposed,
        /// including ones implementing neither interface; for null it does nothing.
        /// </summary>
        private void Detach(object content)
        {
            if (content is IReportContent2 content2)
                content2.OnNewReportContent -= OnNewReportContent;
            else if (content is IReportContent content1)
                content1.OnNewReportContent -= OnNewReportContent;
            (content as IDisposable)?.Dispose();
        }

        private void OnNewReportContent(object sender, NewReportContentEventArgs e)
        {
            // The sender is detached and disposed by the setter. A new content keeps the id of the
            // report it replaces so navigation and storage changes still match it, and a null
            // successor clears the id.
            var reportId = _reportId;
            Content = e.NewContent;
            _reportId = e.NewContent != null ? reportId : Guid.Empty;
        }
    }
}
