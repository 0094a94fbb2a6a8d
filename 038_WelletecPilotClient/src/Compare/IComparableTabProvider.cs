/*
 * Manages tabs keyed by their comparator: it adds and removes pairs, opens a new tab from an id
 * and an optional date, returns the open map, switches comparing on for one tab or off for all,
 * and activates one tab relative to another.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Compare
{
    public interface IComparableTabProvider
    {
        void AddTab(IModelComparator doc, ITab tab);
        void RemoveTab(IModelComparator comparable);
        void CreateNewTab(Tuple<Guid, DateTime?> objectId);
        Dictionary<IModelComparator, ITab> GetOpenedTabs();
        void SetComparingForTab(IModelComparator comparableXpsPreviewModel);
        void CancelComparingForAllTabs();
        void ActivateTabRelativelyAnother(IModelComparator callingFrom, IModelComparator callingTo);
    }
}
