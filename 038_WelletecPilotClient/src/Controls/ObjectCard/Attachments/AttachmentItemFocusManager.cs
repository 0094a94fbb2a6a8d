/*
 * Moves keyboard focus to one attachment in a list when that attachment's id is set on the list
 * through an attached property. Setting the Guid on a GenericListView runs the change callback.
 * The callback scans the items for an AttachmentBase whose StorageItem.Id matches, then focuses
 * that item's generated container through the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments
{
    class AttachmentItemFocusManager
    {
        /// <summary>
        /// The default value is the empty Guid, and the callback runs only when the value changes,
        /// so setting the same id again does not refocus.
        /// </summary>
        public static readonly DependencyProperty AttachmentToFocusProperty =
            DependencyProperty.RegisterAttached("AttachmentToFocus", typeof(Guid), typeof(AttachmentItemFocusManager),
                new PropertyMetadata(default(Guid), OnAttachmentToFocusChanged));

        public static void SetAttachmentToFocus(DependencyObject element, Guid value)
        {
            element.SetValue(AttachmentToFocusProperty, value);
        }

        public static Guid GetAttachmentToFocus(DependencyObject element)
        {
            return (Guid)element.GetValue(AttachmentToFocusProperty);
        }

        private static void OnAttachmentToFocusChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var listBox = sender as GenericListView;
            // On any element other than a GenericListView, the value is stored but has no effect.
            if (listBox == null)
                return;
            var attachmentId = (Guid) e.NewValue;
            foreach (var item in listBox.Items)
            {
                var attachment = item as AttachmentBase;
                if (attachment != null && attachment.StorageItem.Id == attachmentId)
                {
                    // ContainerFromItem returns null when no container has been generated for the
                    // item, for example when it is virtualized out of view, and then nothing is
                    // focused.
                    var attachmentListItem = listBox.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                    if (attachmentListItem != null)
                        listBox.Dispatcher.RunAsync(()=> attachmentListItem.Focus());
                    // The search stops at the first matching item even when that item has no
                    // container.
                    return;
                }
            }
        }
    }
}
