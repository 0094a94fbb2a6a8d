using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;

namespace Welletec.Pilot.Client.Dialogs.ProjectsExplorer
{
    /// <summary>
    /// List view of the 3D-Storage projects explorer: the storage's objects, from which the
    /// selected projects' files are opened on the drive (ProjectsExplorerViewModel's Mount).
    /// </summary>
    public class ProjectsExplorerObjectsViewModel : ObjectsListViewModel
    {
        public ProjectsExplorerObjectsViewModel(IViewModelContext viewModelContext, ObjectsViewProperties viewProperties, INodeViewModelFactory nodeFactory)
            : base(viewModelContext, viewProperties, nodeFactory)
        { }
    }
}
