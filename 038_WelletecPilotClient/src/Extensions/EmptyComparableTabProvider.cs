/*
 * Implements the comparable tab provider as a no-op, so a document view built for extensions gets
 * no comparison tabs. Every command is ignored, and GetOpenedTabs returns a new empty dictionary.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Compare;

namespace Welletec.Pilot.Client.Extensions
{
    internal class EmptyComparableTabProvider : IComparableTabProvider
    {
        public void ActivateTabRelativelyAnother(IModelComparator callingFrom, IModelComparator callingTo)
        {
        }

        public void AddTab(IModelComparator doc, ITab tab)
        {
        }

        public void CancelComparingForAllTabs()
        {
        }

        public void CreateNewTab(Tuple<Guid, DateTime?> objectId)
        {
        }

        public Dictionary<IModelComparator, ITab> GetOpenedTabs()
        {
            // A fresh dictionary is returned on each call, so a caller that adds to it changes
            // nothing here.
            return new Dictionary<IModelComparator, ITab>();
        }

        public void RemoveTab(IModelComparator comparable)
        {
        }

        public void SetComparingForTab(IModelComparator comparableXpsPreviewModel)
        {
        }
    }
}
