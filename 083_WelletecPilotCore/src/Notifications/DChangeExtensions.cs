/*
 * Predicates that classify one change by comparing its Old and New object snapshots: freezing,
 * unfreezing, deletion, restoring, moving, access, files and relations. Each returns a plain bool,
 * so a caller can test several on the same change and act on every one that holds.
 */
using System;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Notifications
{
    public static class DChangeExtensions
    {
        /// <summary>
        /// True only on the transition out of Frozen; Frozen to Frozen gives false.
        /// </summary>
        public static bool HandleUnfrozen(INChange change)
        {
            return change.Old.StateInfo.State == ObjectState.Frozen
                && change.New.StateInfo.State != ObjectState.Frozen;
        }

        /// <summary>
        /// True only on the transition into Frozen, so an object that stays Frozen gives false.
        /// </summary>
        public static bool HandleFrozen(INChange change)
        {
            return change.Old.StateInfo.State != ObjectState.Frozen
                && change.New.StateInfo.State == ObjectState.Frozen;
        }

        /// <summary>
        /// True whenever the new state is InRecycleBin, including when the old state was already
        /// InRecycleBin.
        /// </summary>
        public static bool HandleItemDeleted(INChange change)
        {
            return change.New.StateInfo.State == ObjectState.InRecycleBin;
        }

        /// <summary>
        /// Only an InRecycleBin to Alive change counts. InRecycleBin to Frozen, for example, does not.
        /// </summary>
        public static bool HandleItemRestored(INChange change)
        {
            return change.Old.StateInfo.State == ObjectState.InRecycleBin && change.New.StateInfo.State == ObjectState.Alive;
        }

        public static bool HandleItemMoved(INChange change)
        {
            // Any difference in ParentId counts as a move, including a change between a parent and
            // none.
            return change.Old.ParentId != change.New.ParentId;
        }

        public static bool HandleAccessRightsChanged(INChange change)
        {
            // Access entries are compared in order, so the same entries in a different order count
            // as a change; a SecretInfo difference alone also counts.
            var result = change.Old.Access.SequenceEqual(change.New.Access) && change.Old.SecretInfo == change.New.SecretInfo;
            return !result;
        }

        public static bool HandleFileChanged(INChange change)
        {
            // Annotation, annotation-message, digital-signature, graphic-layer, barcode and
            // text-label files are left out, so only the document's own content files are
            // compared. ToDictionary throws if two kept files share an Id.
            var oldFiles = (from x in change.Old.ActualFileSnapshot.Files where !x.Name.IsAnnotationFile() && !x.Name.IsAnnotationMessageFile() && !x.IsAnyDigitalSignatureFile(change.Old.ActualFileSnapshot.Files) && !x.Name.IsGraphicLayerElementFile() && !x.Name.IsGraphicLayerElementContentFile() && !x.Name.IsBarcodeFile() && !x.Name.IsTextLabelsFile() select x).ToDictionary(x => x.Id, x => x);
            var newFiles = (from x in change.New.ActualFileSnapshot.Files where !x.Name.IsAnnotationFile() && !x.Name.IsAnnotationMessageFile() && !x.IsAnyDigitalSignatureFile(change.New.ActualFileSnapshot.Files) && !x.Name.IsGraphicLayerElementFile() && !x.Name.IsGraphicLayerElementContentFile() && !x.Name.IsBarcodeFile() && !x.Name.IsTextLabelsFile() select x).ToDictionary(x => x.Id, x => x);

            // A file that is gone from the new snapshot, or whose content differs when signatures
            // are ignored, is a change.
            foreach (var oldFile in oldFiles)
            {
                if (!newFiles.ContainsKey(oldFile.Key))
                    return true;

                if (newFiles.ContainsKey(oldFile.Key) && !newFiles[oldFile.Key].EqualsWithoutSignatures(oldFile.Value))
                    return true;
            }

            // This pass catches files that exist only in the new snapshot.
            foreach (var newFile in newFiles)
            {
                if (!oldFiles.ContainsKey(newFile.Key))
                    return true;

                if (oldFiles.ContainsKey(newFile.Key) && !oldFiles[newFile.Key].EqualsWithoutSignatures(newFile.Value))
                    return true;
            }

            // Same file Ids with equal content, ignoring signatures, means no file change.
            return false;
        }

        public static bool HandleRelationChanged(INChange change)
        {
            // Relations are compared as sets of items, so reordering alone is not a change.
            return !change.Old.Relations.SequenceEqualIgnoreOrder(change.New.Relations);
        }
    }
}
