/*
 * Orders cache objects for sorting in three stages: by their type's Sort value, then by a natural
 * comparison of titles, then by hash code. The ascending flag reverses only the title and hash
 * stages, so objects stay grouped by type in the same order either way.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls
{
    public class CacheObjectComparer : IComparer<ICacheObject>, System.Collections.IComparer
    {
        private readonly int _direction;

        public CacheObjectComparer(bool ascending)
        {
            // This is a sign multiplier: 1 keeps the comparison result and -1 reverses it.
            _direction = ascending ? 1 : -1;
        }

        public int Compare(ICacheObject x, ICacheObject y)
        {
            var res = x.Type.Sort.CompareTo(y.Type.Sort);
            if (res != 0)
            {
                return res;
            }

            res = NaturalComparer.Compare(x.GetTitle(), y.GetTitle());
            if (res != 0)
            {
                return _direction * res;
            }

            return _direction * (x.GetHashCode() - y.GetHashCode());
        }

        /// <summary>
        /// Lets non-generic sorting APIs reuse the typed ordering; each argument is converted with
        /// as, so anything that is not an ICacheObject is passed on as null.
        /// </summary>
        public int Compare(object x, object y)
        {
            var objX = x as ICacheObject;
            var objY = y as ICacheObject;
            return Compare(objX, objY);
        }
    }
}
