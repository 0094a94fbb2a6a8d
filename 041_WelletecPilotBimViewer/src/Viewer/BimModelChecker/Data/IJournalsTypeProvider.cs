/*
 * Supplies an IType for each item kind that IBimJournalsModifier handles, with one getter for
 * every item and folder kind, collision journals included.
 */
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data
{
    public interface IJournalsTypeProvider
    {
        IType GetAnalyticSchemaType();
        IType GetAnalyticSchemaFolderType();
        IType GetJournalType();
        IType GetJournalFolderType();
        IType GetSearchSetType();
        IType GetSearchSetTFolderType();
        IType GetCollisionJournalType();

        IType GetCollisionJournalFolderType();
    }
}
