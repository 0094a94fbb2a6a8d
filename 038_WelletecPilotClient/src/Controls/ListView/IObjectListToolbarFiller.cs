/*
 * Fills an object list toolbar. An implementation gets the builder to add items to, along with the
 * menu model, projections repository and task types service.
 */
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls.ListView
{
    public interface IObjectListToolbarFiller
    {
        void Fill(IToolbarBuilder builder, IObjectListMenuModel vm, IProjectionsRepository repository, ITaskTypesService taskTypesService);
    }
}
