/*
 * Classifies SDK types as shortcut, coordination model, coordination model folder, model part,
 * collision journal or collision journal folder types. It also reports whether its types are
 * subscribed and returns the folder type.
 */
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data.ChangeWatcher
{
    public interface IBimCoordinationModelTypeProvider
    {
        bool SubscribedTypes();

        bool IsShortcutType(IType type);
        bool IsCoordinationModelType(IType type);
        bool IsCoordinationModelFolderType(IType type);
        bool IsModelPartType(IType type);
        bool IsCollisionJournalFolderType(IType type);
        bool IsCollisionJournalType(IType type);
        IType GetCoordinationModelFolderType();
        bool IsValidCoordinationModelType(IType type);

    }
}
