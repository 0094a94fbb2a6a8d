/*
 * Imports files dragged onto the current folder node through the document tracker. PreviewDrop and
 * Drop apply the same two checks. The current parent must be an object node whose access level
 * includes Create, and the drop must carry file paths that the tracker accepts. PreviewDrop only
 * chooses the Copy or None effect. Drop repeats both checks before calling ImportFiles, so a drop
 * is refused if the parent or the data no longer qualify.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using System;
using System.Linq;
using System.Windows;
using Welletec.Pilot.VisualElements.Tools.DragAndDrop;

namespace Welletec.Pilot.Client.AutoImport
{
    class AutoimportFilesDropTarget : IDropTarget
    {
        private readonly Func<Welletec.Pilot.VisualElements.Controls.INodeViewModel> _getCurrentParent;
        private readonly IUserFolderDocumentTracker _documentTracker;

        public AutoimportFilesDropTarget(Func<Welletec.Pilot.VisualElements.Controls.INodeViewModel> getCurrentParent, IUserFolderDocumentTracker documentTracker)
        {
            _getCurrentParent = getCurrentParent;
            _documentTracker = documentTracker;
        }

        public PreviewDragDropResult PreviewDrop(IDataObject data)
        {
            return new PreviewDragDropResult(GetTargetParentId() != Guid.Empty && GetSupportedFiles(data).Any() ? DragDropEffects.Copy : DragDropEffects.None);
        }

        public void Drop(IDataObject data)
        {
            var targetId = GetTargetParentId();
            var files = GetSupportedFiles(data);
            if (targetId == Guid.Empty || !files.Any())
                return;
            _documentTracker.ImportFiles(files, targetId);
        }

        private Guid GetTargetParentId()
        {
            // A parent that is not an object node, including null, or a node without Create rights
            // yields Guid.Empty, which both callers treat as no target.
            if (!(_getCurrentParent.Invoke() is IObjectNodeViewModel node) ||
                node.AccessLevel.HasFlag(AccessLevel.Create) == false)
                return Guid.Empty;
            return node.RealId;
        }

        private string[] GetSupportedFiles(IDataObject data)
        {
            // An unsupported tracker or a drop without file data gives an empty array. A file
            // payload that is not a string array also ends up empty. Otherwise each path is tested
            // on its own, so a mixed drop keeps only the accepted files.
            if (_documentTracker.IsSupported == false || data.GetDataPresent(DataFormats.FileDrop) == false)
                return Array.Empty<string>();
            return (data.GetData(DataFormats.FileDrop) as string[])?.Where(_documentTracker.IsSupportedFile).ToArray() ?? Array.Empty<string>();
        }
    }
}
