/*
 * Turns attributes of a journal object into CollisionDetectorParams: the weak distance and the
 * space, void and descendant checks. A missing journal, or a missing or valueless attribute,
 * leaves the default of a freshly constructed CollisionDetectorParams in place.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimServer.Process.Data;

namespace Welletec.Pilot.BimServer.Process.CollisionDetector
{
    class CollisionDetectorSettingsReader : ICollisionDetectorSettingsReader
    {
        private readonly IDataSource _dataSource;

        public CollisionDetectorSettingsReader(IDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        public CollisionDetectorParams ReadSettings(Guid journalId)
        {
            var result = new CollisionDetectorParams();
            var journal = _dataSource.GetObject(journalId);
            if (journal == null)
            {
                return result;
            }

            FillWeakDistance(journal, result);
            FillCheckVoidsAndSpaces(journal, result);

            return result;
        }

        private static void FillWeakDistance(INObject journal, CollisionDetectorParams settings)
        {
            // Only a set DoubleValue is copied; an attribute holding only another kind of value is
            // ignored.
            journal.Attributes.TryGetValue("detectionWeakDistance", out DValue weakDistance);
            if (weakDistance != null)
            {
                if (weakDistance.DoubleValue.HasValue)
                {
                    settings.WeakDistance = weakDistance.DoubleValue.Value;
                }
            }
        }

        private static void FillCheckVoidsAndSpaces(INObject journal, CollisionDetectorParams settings)
        {
            journal.Attributes.TryGetValue("checkSpaces", out DValue checkSpaces);
            if (checkSpaces != null)
            {
                if (checkSpaces.IntValue.HasValue)
                {
                    // Any nonzero integer gives true and zero gives false.
                    settings.CheckSpaces = Convert.ToBoolean(checkSpaces.IntValue);
                }
            }

            journal.Attributes.TryGetValue("checkVoids", out DValue checkVoids);
            if (checkVoids != null)
            {
                if (checkVoids.IntValue.HasValue)
                {
                    settings.CheckVoids = Convert.ToBoolean(checkVoids.IntValue);
                }
            }

            // Unlike the two flags above, this one is read whenever the attribute exists, and a
            // null IntValue converts to false.
            if (journal.Attributes.TryGetValue("includeDescendants", out DValue includeDescendants))
            {
                settings.IncludeDescendants = Convert.ToBoolean(includeDescendants.IntValue);
            }
        }
    }
}
