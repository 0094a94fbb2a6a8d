/*
 * Serves as the tree's root node for a coordination model. It always shows its children and takes
 * its title and icon from the model's parent object, which is loaded asynchronously from the
 * repository.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode
{
    public class RootNodeViewModel : ObjectNodeViewModel
    {
        private string _title;
        private ImageSource _icon;

        public RootNodeViewModel(Guid coordinationModelId, IObjectNodesOwner objectNodesOwner) : base(new IfcNode().WithId(coordinationModelId), objectNodesOwner, false)
        {
            ShowChildren = true;
            // Not awaited, so Title and Icon stay null until both repository lookups finish, and
            // remain null for an empty id.
            UpdateTitleAsync(coordinationModelId);
        }

        public override bool IsRoot => true;
        public override string Title => _title;
        public override ImageSource Icon => _icon;

        private async Task UpdateTitleAsync(Guid coordinationModelId)
        {
            if (coordinationModelId == Guid.Empty)
            {
                return;
            }

            var repository = ObjectNodesOwner.MainCommandSource.Repository;
            // Captures the dispatcher of the thread running the constructor and passes it to each
            // repository call.
            var dispatcher = new ContextDispatcher(Dispatcher.CurrentDispatcher);
            var coordinationModel = await repository.GetObjectAsync(coordinationModelId, dispatcher);
            var parent = await repository.GetObjectAsync(coordinationModel.ParentId, dispatcher);
            _title = parent.DisplayName;
            // Each field is followed by its own change notification so bindings read the new
            // value.
            NotifyOfPropertyChange(nameof(Title));
            _icon = ByteImageConverter.Convert(parent.Type.SvgIcon);
            NotifyOfPropertyChange(nameof(Icon));
        }
    }
}
