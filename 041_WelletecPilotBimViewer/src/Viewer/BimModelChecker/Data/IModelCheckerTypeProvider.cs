/*
 * Supplies the repository object type for each kind of model-checker object.
 */
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data
{
    public interface IModelCheckerTypeProvider
    {
        IType GetAnalyticSchemaType();

        IType GetAnalyticSchemaFolderType();

        IType GetJournalType();

        IType GetJournalFolderType();

        IType GetSearchSetType();

        IType GetSearchSetTFolderType();
    }
}
