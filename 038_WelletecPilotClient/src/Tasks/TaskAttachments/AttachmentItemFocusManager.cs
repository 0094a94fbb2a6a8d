/*
 * Defines an attached Guid property that, when set on a GenericListView, moves keyboard focus to
 * the list item whose attachment storage id matches.
 */
using System;
using System.Windows;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks.TaskAttachments
{
    class AttachmentItemFocusManager
    {
        public static readonly DependencyProperty AttachmentToFocusProperty =
            DependencyProperty.RegisterAttached("AttachmentToFocus", typeof (Guid), typeof (AttachmentItemFocusManager), new PropertyMetadata(default(Guid), OnAttachmentToFocusChanged));

        public static void SetAttachmentToFocus(DependencyObject element, Guid value)
        {
            element.SetValue(AttachmentToFocusProperty, value);
        }

        public static Guid GetAttachmentToFocus(DependencyObject element)
        {
            return (Guid)element.GetValue(AttachmentToFocusProperty);
        }

        /// <summary>
        /// The callback runs only when the value actually changes, so setting the same id twice
        /// focuses once; senders other than GenericListView are ignored.
        /// </summary>
        private static void OnAttachmentToFocusChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var listView = sender as GenericListView;
            if (listView == null)
                return;

            var attachmentId = (Guid)e.NewValue;
            foreach(var item in listView.Items)
            {
                var attachment = item as AttachmentBase;
                // Items that are not AttachmentBase yield null and never match; only the first
                // matching item is considered.
                if (attachment?.StorageItem.Id == attachmentId)
                {
                    // If no container has been generated for the item, nothing is focused.
                    var itemContainer = listView.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                    //we must focus async, because at present moment ListViewItem is in change container process
                    if (itemContainer != null)
                        listView.Dispatcher.RunAsync(() => itemContainer.Focus());
                    break;
                }
            }
        }
    }
}
