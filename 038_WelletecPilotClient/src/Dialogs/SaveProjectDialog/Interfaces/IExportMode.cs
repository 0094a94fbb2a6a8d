/*
 * Strategy for one export mode. It holds a type filter, settable sets of linked source object and
 * folder ids, a check and a factory for export objects under an optional parent, and an async step
 * that adds an object's relations.
 */
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces
{
    internal interface IExportMode
    {
        ITypeFilter Filter { get; }
        HashSet<System.Guid> LinkedSourceObjectIds { get; set; }
        HashSet<System.Guid> LinkedSourceFoldersIds { get; set; }
        ExportObjectGost CreateExportObject(IDocumentObject obj, ExportObjectGost parent);
        bool CanCreateExportObject(IObject obj, ExportObjectGost parent = null);
        Task AddRelationsAsync(IObject obj);
    }
}
