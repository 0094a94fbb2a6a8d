/*
 * Represents a folder of model parts as a tree node. Its icon and hint come from the folder type
 * given at construction. InvalidateFolderStatus works out a loaded, unloaded or partial state from
 * the folder's direct children and raises change notifications so the status icon and hint
 * refresh. Subfolders are judged by their stored FolderState, so a parent's status is only current
 * if its child folders were invalidated before it.
 */
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode
{
    public class ModelPartFolderNodeViewModel : ObjectNodeViewModel
    {
        private ImageSource _statusIcon;
        private string _statusIconHint;

        public ModelPartFolderNodeViewModel(IfcNode source, IObjectNodesOwner objectNodesOwner, IType folderType)
            : base(source, objectNodesOwner, false)
        {
            // Both the icon and the hint tolerate a null folderType through null-conditional
            // access.
            Icon = ByteImageConverter.Convert(folderType?.SvgIcon);
            IconHint = folderType?.Title;
            Update(source);
        }

        public override ImageSource Icon { get; }
        public string IconHint { get; }
        public override bool IsModelPart => false;
        public override bool IsModelPartFolder => true;

        public ModelPartFolderState FolderState { get; private set; }

        public ImageSource StatusIcon
        { 
            get => _statusIcon;
            set
            {
                _statusIcon = value;
                NotifyOfPropertyChange(nameof(StatusIcon));
            }
        }

        public string StatusIconHint
        {
            get => _statusIconHint;
            set
            {
                 _statusIconHint = value;
                NotifyOfPropertyChange(nameof(StatusIconHint));
            }
        }

        public void InvalidateFolderStatus()
        {
            var modelParts = Children.OfType<ModelPartNodeViewModel>().ToList();
            var folders = Children.OfType<ModelPartFolderNodeViewModel>().ToList();

            // Loaded needs every direct model part loaded and every direct subfolder Loaded. With
            // no children of either kind both counts are 0 == 0, so an empty folder counts as
            // Loaded.
            if(modelParts.Count(x => x.IsLoaded) == modelParts.Count &&
                folders.Count(x => x.FolderState == ModelPartFolderState.Loaded) == folders.Count)
            {
                StatusIcon = null;
                StatusIconHint = null;
                FolderState = ModelPartFolderState.Loaded;
            }
            else if (
                modelParts.Count(x => !x.IsLoaded) == modelParts.Count &&
                folders.Count(x => x.FolderState == ModelPartFolderState.Unloaded) == folders.Count)
            {
                // Unloaded needs every part not loaded and every subfolder Unloaded. For example,
                // parts [loaded, unloaded] fail both tests and fall through to the partial branch.
                StatusIcon = Icons.Instance.UnloadedStateIcon;
                StatusIconHint = Resources.ModelPartFolderIsUnloaded;
                FolderState = ModelPartFolderState.Unloaded;
            }
            else
            {
                // This covers the mixed cases, such as one loaded and one unloaded part, or any
                // subfolder that is itself partial.
                StatusIcon = Icons.Instance.PartiallyUnloadedStateIcon;
                StatusIconHint = Resources.ModelPartPartiallyUnloaded;
                FolderState = ModelPartFolderState.PartialyLoaded;
            }
            
            // FolderState has a private setter that raises no notification, so the change is
            // announced once here, after icon, hint and state are all set.
            NotifyOfPropertyChange(nameof(FolderState));
        }
    }
}
