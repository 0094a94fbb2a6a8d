/*
 * Provides two shared non-generic comparers for attachments: one ascending by title through
 * NaturalComparer, and one descending by attach time.
 */
using System;
using System.Collections;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks.TaskAttachments
{
    static class AttachmentComparers
    {
        public static readonly IComparer TitleNaturalAscending =
            new TitleNaturalComparerAscending();

        public static readonly IComparer AttachedTimeDescending =
            new AttachedTimeComparerDescending();

        private class TitleNaturalComparerAscending : IComparer
        {
            public int Compare(object x, object y)
            {
                var a = x as IAttachment;
                var b = y as IAttachment;

                // A null or non-attachment argument compares equal to anything, so such items get
                // no defined order.
                if (a == null || b == null)
                    return 0;

                return NaturalComparer.Compare(a.Title, b.Title);
            }
        }

        private class AttachedTimeComparerDescending : IComparer
        {
            public int Compare(object x, object y)
            {
                var a = x as IAttachment;
                var b = y as IAttachment;
                
                if (a == null || b == null)
                    return 0;
                
                // Negating the ascending result reverses it, putting the most recently attached
                // item first.
                return -a.AttachedTime.CompareTo(b.AttachedTime);
            }
        }
    }
}
