/*
 * Declares version compare mode: comparing two object versions over chosen model parts with
 * optional dimming, reporting whether the mode is active, and leaving it.
 */
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;

namespace Welletec.Pilot.BimViewer.Dialogs
{
    public interface IComparer
    {
        bool IsInCompareMode { get; }

        void CompareVersions(ObjectVersionModel actualVersion, ObjectVersionModel versionToCompare, IReadOnlyList<System.Guid> modelPartIds, bool dim);

        void ExitCompareMode();
    }
}
