/*
 * Classifies SDK types for model parts: relations, relation folders, remarks, remark folders and
 * files. IsRemarkType also accepts a raw integer type id.
 */
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data.ChangeWatcher
{
    public interface IBimModelPartTypeProvider
    {
        bool SubscribedTypes();

        bool IsRelationType(IType type);
        bool IsRelationFolderType(IType type);
        bool IsRemarkType(IType type);
        bool IsRemarkType(int type);
        bool IsRemarkFolderType(IType type);
        bool IsValidModelPartType(IType type);
        bool IsFileType(IType type);
    }
}
