/*
 * Provides two shared non-generic comparers for sorting attachment items: one orders them by title
 * through NaturalComparer.Compare, and the other orders them by attached time with the newest
 * first.
 */
using System;
using System.Collections;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments
{
    static class AttachmentComparers
    {
        public static readonly IComparer TitleNaturalAscending = new TitleNaturalComparerAscending();

        public static readonly IComparer AttachedTimeDescending = new AttachedTimeComparerDescending();

        private class TitleNaturalComparerAscending : IComparer
        {
            public int Compare(object x, object y)
            {
                // If either argument is not an IAttachment, the comparer returns 0 and treats the
                // pair as equal, so a mixed list does not throw but those items get no defined
                // order.
                if (!(x is IAttachment attachmentX) || !(y is IAttachment attachmentY))
                    return 0;
                return NaturalComparer.Compare(attachmentX.Title, attachmentY.Title);
            }
        }

        private class AttachedTimeComparerDescending : IComparer
        {
            public int Compare(object x, object y)
            {
                if (!(x is IAttachment attachmentX) || !(y is IAttachment attachmentY))
                    return 0;
                // Negating CompareTo reverses the order: a 10:00 item compared with a 09:00 item
                // gives -1, so the later item sorts first.
                return -attachmentX.AttachedTime.CompareTo(attachmentY.AttachedTime);
            }
        }
    }
}
