/*
 * Shows a preview of the message being replied to and reports clicks on it with the replied
 * message's Id. When AttachmentsManager changes, the control takes the first attachment of the
 * replied message's latest text, using an edit if one exists. It looks that attachment up among
 * the manager's attachments and stores it in AttachmentImage. A handler on the manager's
 * attachment collection re-runs the lookup on additions, and on any removal clears the image and
 * detaches itself. RepliedMessage must be set before AttachmentsManager, because the lookup runs
 * only in the manager's change callback.
 */
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.Client.Chats.Chat.Tools;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Welletec.Pilot.Client.Controls.Chats
{
    public class ReplyControl : Control
    {
        public static readonly DependencyProperty RepliedMessageProperty =
            DependencyProperty.Register("RepliedMessage", typeof(ChatMessage), typeof(ReplyControl));

        public static readonly DependencyProperty MouseDownCallbackProperty =
            DependencyProperty.Register("MouseDownCallback", typeof(Action<Guid>), typeof(ReplyControl));

        /// <summary>
        /// The validate callback accepts every value, so only the declared type limits what can be
        /// stored.
        /// </summary>
        public static readonly DependencyProperty AttachmentImageProperty =
            DependencyProperty.Register("AttachmentImage", typeof(IAttachment), typeof(ReplyControl),
                new UIPropertyMetadata(null),
                o => true);

        public static readonly DependencyProperty AttachmentsManagerProperty =
            DependencyProperty.Register("AttachmentsManager", typeof(MessageAttachmentsManager),
                typeof(ReplyControl), new UIPropertyMetadata(null,
                    AttachmentManagerChanged),
                o => true);

        public override void OnApplyTemplate()
        {
            // Clicks reach MouseDownClick only after the template has been applied.
            MouseLeftButtonDown += MouseDownClick;
        }

        private static void AttachmentManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var reply = (ReplyControl)d;
            var manager = (MessageAttachmentsManager)e.NewValue;

            // With no manager or no replied message there is nothing to look up, so any earlier
            // image is cleared.
            if (manager == null || reply.RepliedMessage == null)
            {
                reply.AttachmentImage = null;
            }
            else
            {
                SubscribeAttachments(reply, manager);
                reply.AttachmentImage = GetAttachment(reply.RepliedMessage, manager);
            }
        }

        private static void SubscribeAttachments(ReplyControl control, MessageAttachmentsManager manager)
        {
            // The variable is declared before it is assigned so the lambda can refer to itself
            // when it unsubscribes.
            NotifyCollectionChangedEventHandler handler = null;
            handler = (o, e) =>
            {
                // Any removal clears the image and stops listening, even when the removed item is
                // not this message's attachment.
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    manager.Attachments.CollectionChanged -= handler;
                    control.AttachmentImage = null;
                }

                // Additions re-run the lookup, so an attachment that loads after the reply is
                // shown still appears.
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    control.AttachmentImage = GetAttachment(control.RepliedMessage, manager);
                }
            };

            manager.Attachments.CollectionChanged += handler;
        }

        private static IAttachment GetAttachment(ChatMessage repliedMsg, MessageAttachmentsManager manager)
        {
            var msg = GetActualMessage(repliedMsg);
            var data = msg.GetMessageData<DTextMessageData>();

            if (!data.Attachments.Any())
                return null;

            // Only the first attachment relation is used. It is matched by storage object Id, so
            // the result is null while that attachment is not yet in the manager.
            var rel = data.Attachments.First();

            return manager.Attachments.FirstOrDefault(x => x.StorageItem.Id == rel.ObjectId);
        }

        private static INMessage GetActualMessage(ChatMessage message)
        {
            // Takes the EditTextMessage with the latest ServerDate. Edits at times 1 and 3 give
            // the one at 3, and a message with no edits falls back to the original.
            var msg = message.RelatedMessages.Where(x => x.Type == MessageType.EditTextMessage)
                          .OrderBy(x => x.ServerDate).LastOrDefault()
                      ?? message.Message;

            return msg;
        }


        public ChatMessage RepliedMessage
        {
            get { return (ChatMessage)GetValue(RepliedMessageProperty); }
            set { SetValue(RepliedMessageProperty, value); }
        }

        public Action<Guid> MouseDownCallback
        {
            get { return (Action<Guid>)GetValue(MouseDownCallbackProperty); }
            set { SetValue(MouseDownCallbackProperty, value); }
        }

        public IAttachment AttachmentImage
        {
            get { return (IAttachment)GetValue(AttachmentImageProperty); }
            set { SetValue(AttachmentImageProperty, value); }
        }

        public MessageAttachmentsManager AttachmentsManager
        {
            get { return (MessageAttachmentsManager)GetValue(AttachmentsManagerProperty); }
            set { SetValue(AttachmentsManagerProperty, value); }
        }

        private void MouseDownClick(object sender, MouseButtonEventArgs e)
        {
            // The event is marked handled before any check, so the click never bubbles to
            // ancestors, even when it is ignored.
            e.Handled = true;
            if (e.OriginalSource is ChatMessagesListView)
                return;

            if (sender is not ReplyControl reply || reply.RepliedMessage == null)
            {
                return;
            }

            // Nothing happens if no callback has been set.
            MouseDownCallback?.Invoke(reply.RepliedMessage.Id);
        }
    }
}
