/*
 * Builds the context menu for linked objects. With nothing selected, it offers only a paste item,
 * and only when the manager is an editable linked-objects manager. With a selection, it adds the
 * attachment commands for the selected items. Either way, each plugin registered for linked-object
 * menus then adds its own items, using a context built from the selection.
 */
using System.Linq;
using System.Windows;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems;
using Welletec.Pilot.Common;
using Welletec.Pilot.PluginLoader;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.PluginLoader.ClientHost.Menu;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.DocumentExplorer.LinkedObjectsView
{
    class LinkedObjectsContextMenuDirector : AttachmentsContextMenuDirector
    {
        protected internal override void Construct(IContextMenuBuilder contextMenu, FrameworkElement target)
        {
            var attachments = GetSelectedAttachments(target);
            var attachmentsManager = GetAttachmentsManager(target);

            if (attachments.Count == 0)
            {
                // A manager that is not an ILinkedObjectsManager, or one that is read-only, gets
                // no items from this branch, so the built-in part of the menu stays empty.
                if (attachmentsManager is ILinkedObjectsManager linkedObjects && !linkedObjects.IsReadonly)
                {
                    contextMenu.AddItem("miInsertObjectAttachments").WithCommand(linkedObjects.PasteAttachmentsCommand);
                }
            }
            else
            {
                WithOpenAttachment(contextMenu, attachments, attachmentsManager);
                WithCopyAttachment(contextMenu, attachments, attachmentsManager);
                WithProperties(contextMenu, attachments, attachmentsManager);
                WithBatchPrinting(contextMenu, attachments, attachmentsManager);
                WithRemoveAttachment(contextMenu, attachments, attachmentsManager);
            }

            // Plugin items are appended after the built-in ones, in the order the extensions
            // observer returns the plugins.
            var plugins = attachmentsManager.ViewModelContext.ExtensionsObserver
                .GetService<Welletec.Pilot.SDK.Menu.IMenu<LinkedObjectsContext>>().ToList();
            foreach (var plugin in plugins)
            {
                // Only selected AttachmentBase items become data objects, so the flag below can be
                // false even when the selection count is not zero.
                var dataObjects = attachments.OfType<AttachmentBase>()
                    .Select(x => DataObjects.Create(x.StorageItem)).ToList();
                var context = new LinkedObjectsContext(dataObjects, dataObjects.Any());
                // Each plugin gets its own builder and context, and the builder is disposed as
                // soon as that plugin's Build call returns.
                using (var builder = new PluginMenuBuilder<LinkedObjectsContext>(contextMenu, plugin, context))
                {
                    plugin.Build(builder, context);
                }
            }
        }
    }
}
