/*
 * Lays out attachment list items in fixed groups by content type. The groups are stacked
 * vertically, and within each group items wrap left to right. Measure gives every child the full
 * available size, then calls ArrangeOverride to compute the height, so the arrange pass also runs
 * during measure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments
{
    public class AttachmentsPanel : Panel
    {
        /// <summary>
        /// Each key lists the content types that form one group, and groups are laid out in
        /// enumeration order. The bool marks groups whose items each take their own row when the
        /// manager is read-only. Children whose content type appears in no list are never arranged.
        /// </summary>
        private static readonly Dictionary<List<Type>, bool> TypesGroupsOrder = new Dictionary<List<Type>, bool>
        {
            {
                new List<Type>
                {
                    typeof(AttachmentsItems.ObjectAttachment),
                    typeof(AttachmentsItems.ShortcutAttachment),
                    typeof(AttachmentsItems.FileAttachment)
                }, false
            },
            {
                new List<Type> {typeof(AttachmentsItems.ExternalFiles.ExternalFilePictureAttachment)}, true
            },
            {
                new List<Type> {typeof(AttachmentsItems.ExternalFiles.ExternalFileAnimationAttachment)}, true
            },
            {
                new List<Type> {typeof(AttachmentsItems.ExternalFiles.ExternalFileVideoAttachment)}, true
            },
            {
                new List<Type> {typeof(AttachmentsItems.ExternalFiles.ExternalFileVoiceAttachment)}, true
            },
            {
                new List<Type>
                {
                    typeof(AttachmentsItems.ExternalFiles.ExternalFileGenericAttachment)
                }, false
            }
        };

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (var child in InternalChildren)
                ((UIElement)child).Measure(new Size(availableSize.Width, availableSize.Height));
            // Width is always the available width, while height comes from arranging the children
            // against the available size.
            return new Size(availableSize.Width, ArrangeOverride(availableSize).Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var totalHeight = 0.0;
            foreach (var typesGroup in TypesGroupsOrder)
            {
                var x = 0.0;
                var y = 0.0;
                var availWidth = finalSize.Width;
                // Matching compares the exact runtime type of Content, so a subclass of a listed
                // type does not join that group.
                var groupItems = InternalChildren.OfType<ListViewItem>().Where(c => typesGroup.Key.Any(t => t == c.Content.GetType())).ToList();
                if (!groupItems.Any())
                    continue;
                foreach (var listViewItem in groupItems)
                {
                    var desiredSize = listViewItem.DesiredSize;
                    var w = desiredSize.Width;
                    var h = desiredSize.Height;
                    // This is true only for a flagged group in read-only mode. For example, three
                    // read-only pictures each start a new row with x left at 0, so they stack
                    // vertically.
                    var isReadonly = ((Interfaces.IAttachment)listViewItem.Content).AttachmentsManager.IsReadonly && typesGroup.Value;
                    // Wrap example: with a width of 300 and items 120 wide, the first two fit
                    // (available width goes 300, 180, 60). The third needs 120, more than 60, so
                    // it starts a new row at x 0 and totalHeight grows by the previous row's
                    // height.
                    if (isReadonly || availWidth < w)
                    {
                        x = 0.0;
                        totalHeight += y;
                        y = 0.0;
                        availWidth = finalSize.Width;
                    }

                    listViewItem.Arrange(new Rect(new Point(x, totalHeight), desiredSize));
                    // y tracks the tallest item in the current row, and that height is added to
                    // totalHeight when the row closes.
                    y = Math.Max(y, h);

                    if (isReadonly)
                        continue;
                    x += w;
                    availWidth -= w;
                }
                if (groupItems.Any())
                    totalHeight += y;
            }
            return new Size(finalSize.Width, totalHeight);
        }
    }
}
