/*
 * Builds the context menu for an attachment list from two attached properties on the target
 * element: the current selection, and the AttachmentsManager that supplies commands and read-only
 * state. Construct picks built-in items by the shape of the selection, then appends items from
 * every plugin menu registered for AttachmentManagerContext. Each With* helper checks its own
 * conditions before adding items, so the order of calls in Construct decides the order of the
 * items. Both attached properties must be set on the target, because Construct reads them without
 * null checks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems.ExternalFiles;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.PluginLoader.ClientHost.Menu;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments
{
    public class AttachmentsContextMenuDirector : ContextMenuDirectorBase
    {
        /// <summary>
        /// The default is null, but Construct reads Count on this list unconditionally, so the
        /// target must carry a list, even an empty one.
        /// </summary>
        public static readonly DependencyProperty SelectedAttachmentsProperty = DependencyProperty.RegisterAttached(
            "SelectedAttachments", typeof(IList), typeof(AttachmentsContextMenuDirector),
            new PropertyMetadata(null));

        public static IList GetSelectedAttachments(DependencyObject obj)
        {
            return (IList)obj.GetValue(SelectedAttachmentsProperty);
        }

        public static void SetSelectedAttachments(DependencyObject obj, IList value)
        {
            obj.SetValue(SelectedAttachmentsProperty, value);
        }

        /// <summary>
        /// The manager supplies every command, the IsReadonly flag, the container id and the
        /// extensions observer used by the menu.
        /// </summary>
        public static readonly DependencyProperty AttachmentsManagerProperty = DependencyProperty.RegisterAttached(
            "AttachmentsManager", typeof(AttachmentsManager), typeof(AttachmentsContextMenuDirector),
            new PropertyMetadata(null));

        public static AttachmentsManager GetAttachmentsManager(DependencyObject obj)
        {
            return (AttachmentsManager)obj.GetValue(AttachmentsManagerProperty);
        }

        public static void SetAttachmentsManager(DependencyObject obj, AttachmentsManager value)
        {
            obj.SetValue(AttachmentsManagerProperty, value);
        }

        public override string MenuName => "AUIDAttachmentsMenu";

        protected internal override void Construct(IContextMenuBuilder contextMenu, FrameworkElement target)
        {
            var selectedAttachments = GetSelectedAttachments(target);
            var attachmentsManager = GetAttachmentsManager(target);
            // With an empty selection, only the three add commands are offered, and only when the
            // manager is not read-only.
            if (selectedAttachments.Count == 0)
            {
                if (!attachmentsManager.IsReadonly)
                {
                    contextMenu.AddItem("miAddObjectAttachments").WithCommand(attachmentsManager.AddObjectAttachmentsCommand);
                    contextMenu.AddItem("miAddFileAttachments").WithCommand(attachmentsManager.AddFileAttachmentsCommand);
                    contextMenu.AddItem("miAddFolderAttachments").WithCommand(attachmentsManager.AddFolderAttachmentsCommand);
                }
            }
            else
            {
                // If any selected IAttachment is forbidden, no built-in item is added at all, not
                // even Remove. Plugin items are still appended below.
                if (!selectedAttachments.OfType<IAttachment>().Any(x => x.IsForbidden))
                {
                    var externalFilesCount = selectedAttachments.OfType<ExternalFileAttachmentBase>().Count();
                    // attachmentsCount counts every entry that is not an external file, including
                    // entries that are not IAttachment.
                    var attachmentsCount = selectedAttachments.Count - externalFilesCount;

                    // A lone external file gets Save As and Copy Link, and both commands receive
                    // the whole list. A selection of one object plus one external file gives
                    // counts of 1 and 1, matches neither branch, and offers only Remove.
                    if (selectedAttachments.Count == 1 && selectedAttachments[0] is ExternalFileAttachmentBase)
                    {
                        contextMenu.AddItem("miSaveAsAttachment").WithCommand(attachmentsManager.SaveAsAttachmentCommand).WithCommandParameter(selectedAttachments);
                        contextMenu.AddItem("miCopyAttachmentLink").WithCommand(attachmentsManager.CopyAttachmentCommand).WithCommandParameter(selectedAttachments);
                    }
                    else if (attachmentsCount > 0 && externalFilesCount == 0)
                    {
                        // This branch is reached only when nothing selected is an external file.
                        // Two objects give attachmentsCount 2, so Open and Actualize, which are
                        // single-item only, are skipped, while Properties and printing still
                        // appear.
                        WithOpenAttachment(contextMenu, selectedAttachments, attachmentsManager);
                        WithProperties(contextMenu, selectedAttachments, attachmentsManager);
                        WithBatchPrinting(contextMenu, selectedAttachments, attachmentsManager);
                        WithActualizeAttachment(contextMenu, selectedAttachments, attachmentsManager);
                    }
                    // Remove is appended in every non-forbidden case, after any other built-in
                    // items.
                    WithRemoveAttachment(contextMenu, selectedAttachments, attachmentsManager);
                }
            }

            // Plugins receive only AttachmentBase items, wrapped by DataObjects.Create. With an
            // empty selection the list is empty and the context carries just the container id.
            var pluginDataItems = selectedAttachments.OfType<AttachmentsItems.AttachmentBase>()
                .Select(x => DataObjects.Create(x.StorageItem)).ToList();  
            var context = new AttachmentManagerContext(attachmentsManager.AttachmentContainerId, pluginDataItems);
            // Every registered menu builds into the same context menu, and each plugin's builder
            // is disposed right after its Build call.
            var menus = attachmentsManager.ViewModelContext.ExtensionsObserver.GetService<IMenu<AttachmentManagerContext>>().ToList();
            foreach (var menu in menus)
            {
                using (var menuBuilder = new PluginMenuBuilder<AttachmentManagerContext>(contextMenu, menu, context))
                {
                    menu.Build(menuBuilder, context);
                }
            }
        }

        protected void WithOpenAttachment(IContextMenuBuilder contextMenu, IList selectedAttachments, AttachmentsManager attachmentsManager)
        {
            if (selectedAttachments.Count == 1)
            {
                // Open receives the single selected item as its parameter, while most other
                // commands receive the whole list.
                contextMenu.AddItem("miOpenAttachment").WithCommand(attachmentsManager.OpenAttachmentCommand).WithCommandParameter(selectedAttachments[0]);
            }
        }

        protected void WithCopyAttachment(IContextMenuBuilder contextMenu, IList selectedAttachments, AttachmentsManager attachmentsManager)
        {
            if (selectedAttachments.Count > 0)
            {
                // Copy passes the whole selection and is added only when the selection has at
                // least one item.
                contextMenu.AddItem("miCopyAttachment").WithCommand(attachmentsManager.CopyAttachmentCommand).WithCommandParameter(selectedAttachments);
            }
        }

        protected void WithProperties(IContextMenuBuilder contextMenu, IList selectedAttachments, AttachmentsManager attachmentsManager)
        {
            // Properties and Sharing Settings are always added together and both take the full
            // selection.
            contextMenu.AddItem("miShowProperties").WithCommand(attachmentsManager.ShowAttachmentPropertiesCommand)
                .WithCommandParameter(selectedAttachments);

            contextMenu.AddItem("miShowSharingSettings").WithCommand(attachmentsManager.ShowSharingSettingsCommand)
                .WithCommandParameter(selectedAttachments);
        }

        protected void WithBatchPrinting(IContextMenuBuilder contextMenu, IList selectedAttachments, AttachmentsManager attachmentsManager)
        {
            var featuresManager = attachmentsManager.ViewModelContext.Context.GetClientFeatures();
            // Batch printing appears only when the client features value is SimpleMerge or
            // AdvancedMerge. Any other value returns without adding anything.
            if (featuresManager != ClientFeatures.SimpleMerge && featuresManager != ClientFeatures.AdvancedMerge) return;

            contextMenu.AddItem("miBatchPrintingSelectedElemets").WithCommand(attachmentsManager.BatchPrintingSelectedElementsCommand)
                .WithCommandParameter(selectedAttachments);
        }

        protected void WithRemoveAttachment(IContextMenuBuilder contextMenu, IList selectedAttachments, AttachmentsManager attachmentsManager)
        {
            // A read-only manager gets neither the separator nor the Remove item.
            if (attachmentsManager.IsReadonly) return;

            contextMenu.AddSeparator();
            contextMenu.AddItem("miRemoveAttachments").WithCommand(attachmentsManager.RemoveAttachmentsCommand).WithCommandParameter(selectedAttachments);
        }

        protected void WithActualizeAttachment(IContextMenuBuilder contextMenu, IList selectedAttachments, AttachmentsManager attachmentsManager)
        {
            // Actualize needs exactly one selected item and CanActualizeAllAttachments set to
            // true.
            if (selectedAttachments.Count != 1 || !attachmentsManager.CanActualizeAllAttachments) return;
            contextMenu.AddItem("miActualizeAttachment").WithCommand(attachmentsManager.ActualizeAttachmentCommand).WithCommandParameter(selectedAttachments[0]);
        }
    }
}
