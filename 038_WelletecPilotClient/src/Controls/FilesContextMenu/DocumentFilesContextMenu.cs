/*
 * Builds the context menu for the files of a document. BuildMenu creates a
 * DocumentFilesMenuBuildingContext and pushes it through the fluent extension methods of
 * MenuItemsProvider. Each method adds one item bound to a command of the model, usually with the
 * whole selected-node array as the command parameter. Most add their item only when the model's
 * matching visibility check returns true. Which items appear depends on whether the selection is
 * usable and whether the model reports itself as mounted. Afterwards, every plugin extension
 * registered for document-file menus gets its own pass over the same building context to add its
 * items.
 */
using System;
using System.Linq;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.PluginLoader.ClientHost.Menu;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.PluginObjects.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Utils;
using Welletec.Pilot.VisualElements.Tools;
using Resources = Welletec.Pilot.ProjectionsRepository.Properties.Resources;
using Utils = Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.Client.Controls.FilesContextMenu
{
    /// <summary>
    /// Turns the state of a file-menu model into menu items. The model and the context wrapper are
    /// both required and are kept for the lifetime of the instance.
    /// </summary>
    public class DocumentFilesContextMenu
    {
        protected readonly IDocumentFilesContextMenuModel _model;
        protected readonly IContextWrapper _context;

        public DocumentFilesContextMenu(IDocumentFilesContextMenuModel model, IContextWrapper context)
        {
            // A null model or context fails here, at construction, rather than later inside
            // BuildMenu.
            _model = model ?? throw new ArgumentNullException(nameof(model));
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public void BuildMenu(IContextMenuBuilder menuBuilder)
        {
            // Read once for the built-in items. The plugin loop further down reads SelectedNodes
            // again on each pass.
            var selectedNodes = _model.SelectedNodes;

            var context = new DocumentFilesMenuBuildingContext(_model, menuBuilder, _context);
            // Paste sits outside the selection check. It can therefore appear with a null
            // selection or one containing null entries, and SelectedNodes is passed to it
            // unchanged even when null.
            context
                .WithPasteFileCommand();

            // A null array or any null entry skips every selection-based item. An empty array
            // passes, since All is true on an empty sequence. In that case open, open-with, copy,
            // cut and remove are still offered, while the block below that needs at least one node
            // is skipped.
            if (selectedNodes != null && selectedNodes.All(x => x != null))
            {
                context
                    .WithOpenSourceFileCommand()
                    .WithOpenWithCommand()
                    .WithCopyFileCommand()
                    .WithCutFileCommand();

                // The state, sync, sharing and subscription items need at least one selected node.
                if (selectedNodes.Length > 0)
                {
                    // When mounted, the file-sync items are offered: state, get latest, commit,
                    // both publish modes, discard, revert and download. When not mounted, these
                    // are left out and only unlock plus the sharing-through-lock items remain.
                    if (_model.IsMounted)
                    {
                        // With more than one node the caption stays empty, so the state item gets
                        // an empty header. With one node whose state has only the Edited flag, the
                        // header becomes the edited-state text in square brackets.
                        var caption = string.Empty;
                        if (selectedNodes.Length == 1)
                        {
                            caption = $"[{ConvertStateToCaption(selectedNodes[0].FileState)}]";
                        }

                        context
                            .Separator()
                            .WithStateCommand(caption)
                            .WithUnlockCommand()
                            .WithGetLatestVersionCommand()
                            .WithCommitCommand() //Фиксация
                            .WithPublishAndCommitCommand() //Опубликовать в режиме создания
                            .WithAppendPublishAndCommitCommand() //Опубликовать в режиме редактирования
                            .WithDiscardCommand() //Отменить
                            .WithRevertCommand() //Вернуться
                            .WithDownloadCommand() //Скачать
                            .WithSharingSettingsCommand() //Настройки доступа
                            .WithShowHistoryCommand() //Показать историю
                            .WithSubscribeCommand() //Подписаться
                            .WithUnSubscribeCommand() //Отменить подписку
                            .WithShowChatDialogCommand() //Чат
                            .WithShowPropertiesDialogCommand()
                            .WithCopyLinkCommand() //Ссылка
                            .WithFreezing() //Заморозить
                            .WithLockCommand(); //Блокировать
                    }
                    else
                    {
                        // The same order as the mounted branch, without state, get latest, commit,
                        // publish, discard, revert and download.
                        context
                            .Separator()
                            .WithUnlockCommand()
                            .WithSharingSettingsCommand()
                            .WithShowHistoryCommand()
                            .WithSubscribeCommand()
                            .WithUnSubscribeCommand()
                            .WithShowChatDialogCommand()
                            .WithShowPropertiesDialogCommand()
                            .WithCopyLinkCommand()
                            .WithFreezing()
                            .WithLockCommand();
                    }
                }

                // Remove is added without a visibility check for any usable selection, including
                // an empty one.
                context
                    .Separator()
                    .WithRemoveSourceFileCommand();
            }

            // The extension list is materialised once. Each extension then builds into the same
            // context, after all built-in items.
            var extensions = _model.ExtensionsObserver.GetService<IMenu<DocumentFilesContext>>().ToList();

            foreach (var extension in extensions)
            {
                // A null selection becomes an empty array, and null entries are filtered out
                // below, so plugins always receive a list, possibly empty.
                var selectedItems = _model.SelectedNodes ?? new DocumentFileNodeViewModel[0];
                var pluginDataObject = DataObjects.Create(_model.StorageItem);
                // Each file becomes a data object carrying its storage item, its file state, and
                // its absolute path under the model's storage. If the node has no path info, the
                // path is null.
                var storageObjects = selectedItems.Where(x => x != null).Select(x => new { Item = x, PathInfo = x.GetPathInfo() })
                    .Select(x => DataObjects
                        .Create(x.Item.StorageItem, x.Item.FileState, x.PathInfo == null ? null : Utils.PathConverter.GetAbsolutePath(x.PathInfo.Path, _model.PilotStorage))).ToList();
                // The third argument tells the plugin whether any file is selected. The whole
                // context is rebuilt for each extension from the same model values.
                var documentFilesContext = new DocumentFilesContext(pluginDataObject, storageObjects, storageObjects.Any(), _model.IsMounted, _model.DocumentFilesUsage);
                // The plugin builder wraps the shared context and is disposed as soon as that
                // extension's Build returns.
                using (var pluginMenuBuilder = new PluginMenuBuilder<DocumentFilesContext>(context, extension, documentFilesContext))
                {
                    extension.Build(pluginMenuBuilder, documentFilesContext);
                }
            }
        }

        /// <summary>
        /// Flags are tested in a fixed order and the first match wins. A state with both Loaded and
        /// Edited therefore reads as loaded. Updating maps to the uploading text and Deleted to the
        /// StateNone text. A state with none of these flags gives an empty string, which BuildMenu
        /// turns into the header "[]".
        /// </summary>
        private string ConvertStateToCaption(ProjectFileState state)
        {
            if (state.HasFlag(ProjectFileState.Loaded))
            {
                return Resources.StateLoaded;
            }
            
            if (state.HasFlag(ProjectFileState.Edited))
            {
                return Resources.StateEdited;
            }

            if (state.HasFlag(ProjectFileState.Outdated))
            {
                return Resources.StateOutdated;
            }

            if (state.HasFlag(ProjectFileState.Updating))
            {
                return Resources.StateUploading;
            }

            if (state.HasFlag(ProjectFileState.Aborted))
            {
                return Resources.StateAborted;
            }

            if (state.HasFlag(ProjectFileState.Deleted))
            {
                return Resources.StateNone;
            }

            if (state.HasFlag(ProjectFileState.Temp))
            {
                return Resources.StateTemp;
            }

            if (state.HasFlag(ProjectFileState.Downloading))
            {
                return Resources.StateDownloading;
            }

            if (state.HasFlag(ProjectFileState.Conflicted))
            {
                return Resources.StateConflicted;
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// A menu building context that also exposes the file-menu model, so the extension methods
    /// below can read visibility flags, commands and the selection.
    /// </summary>
    internal class DocumentFilesMenuBuildingContext : MenuBuildingContext
    {
        public IDocumentFilesContextMenuModel Model => _viewModel;

        protected readonly IDocumentFilesContextMenuModel _viewModel;

        public DocumentFilesMenuBuildingContext(IDocumentFilesContextMenuModel model, IContextMenuBuilder builder, IContextWrapper context) : base(builder, context)
        {
            _viewModel = model;
        }
    }

    /// <summary>
    /// Fluent helpers. Each returns the same context it received, so calls chain in BuildMenu, and
    /// each item is keyed by the string id passed to AddItem.
    /// </summary>
    internal static class MenuItemsProvider
    {
        #region Document file

        /// <summary>
        /// Adds a separator unconditionally, whether or not any items follow it.
        /// </summary>
        public static DocumentFilesMenuBuildingContext Separator(this DocumentFilesMenuBuildingContext menu)
        {
            menu.AddSeparator();

            return menu;
        }

        /// <summary>
        /// Most items below follow this shape. The item is added only when the model's visibility
        /// method returns true, and it is bound to the model's command with the whole SelectedNodes
        /// array as the parameter.
        /// </summary>
        public static DocumentFilesMenuBuildingContext WithUnlockCommand(this DocumentFilesMenuBuildingContext menu)
        {
            if (menu.Model.UnlockVisible())
            {
                menu.AddItem("miUnlock")
                    .WithHeader(Client.Properties.Resources.MenuUnlock)
                    .WithCommand(menu.Model.UnlockCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }

            return menu;
        }

        /// <summary>
        /// Unlike the others, this item takes its header from the caller (the bracketed state text)
        /// and passes no command parameter.
        /// </summary>
        public static DocumentFilesMenuBuildingContext WithStateCommand(this DocumentFilesMenuBuildingContext menu, string caption)
        {
            if (menu.Model.StateVisible())
            {
                menu.AddItem("miState")
                    .WithHeader(caption)
                    .WithCommand(menu.Model.StateCommand);
            }

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithGetLatestVersionCommand(this DocumentFilesMenuBuildingContext menu)
        {
            if (menu.Model.GetLatestVersionVisible())
            {
                menu.AddItem("miGetLatestVersion")
                    .WithHeader(Client.Properties.Resources.MenuGetLatestVersion)
                    .WithCommand(menu.Model.GetLatestVersionCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithPublishAndCommitCommand(this DocumentFilesMenuBuildingContext menu)
        {
            if (menu.Model.PublishAndCommitVisible())
            {
                // Resources here is the ProjectionsRepository alias, not the client resources used
                // by most other items.
                menu.AddItem("miPublishAndCommit")
                    .WithHeader(Resources.PublishCommand)
                    .WithCommand(menu.Model.PublishAndCommitCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithAppendPublishAndCommitCommand(this DocumentFilesMenuBuildingContext menu)
        {
            if (menu.Model.AppendPublishAndCommitVisible())
            {
                menu.AddItem("miAppendPublishAndCommit")
                    .WithHeader(Resources.AppendPublishCommand)
                    .WithCommand(menu.Model.AppendPublishAndCommitCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithCommitCommand(this DocumentFilesMenuBuildingContext menu)
        {
            if (menu.Model.CommitVisible())
            {
                menu.AddItem("miCommit")
                    .WithHeader(Client.Properties.Resources.MenuCommit)
                    .WithCommand(menu.Model.CommitCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithDiscardCommand(this DocumentFilesMenuBuildingContext menu)
        {
            if (menu.Model.DiscardVisible())
            {
                menu.AddItem("miDiscard")
                    .WithHeader(Client.Properties.Resources.MenuDiscard)
                    .WithCommand(menu.Model.DiscardCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithRevertCommand(this DocumentFilesMenuBuildingContext menu)
        {
            if (menu.Model.RevertVisible())
            {
                menu.AddItem("miRevert")
                    .WithHeader(Client.Properties.Resources.MenuRevert)
                    .WithCommand(menu.Model.RevertCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithDownloadCommand(this DocumentFilesMenuBuildingContext menu)
        {
            if (menu.Model.DownloadVisible())
            {
                menu.AddItem("miDownload")
                    .WithHeader(Client.Properties.Resources.MenuDownload)
                    .WithCommand(menu.Model.DownloadCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithSharingSettingsCommand(this DocumentFilesMenuBuildingContext menu)
        {
            if (menu.Model.ShareSettingsVisible())
            {
                menu.AddItem("miShareSettings")
                    .WithHeader(ClientCore.Properties.Resources.MenuSharingSettings)
                    .WithCommand(menu.Model.SharingSettingsCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithShowHistoryCommand(this DocumentFilesMenuBuildingContext menu)
        {
            if (menu.Model.ShowHistoryVisible())
            {
                menu.AddItem("miShowHistory")
                    .WithHeader(Client.Properties.Resources.MenuShowHistory)
                    .WithCommand(menu.Model.ShowHistoryCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithSubscribeCommand(this DocumentFilesMenuBuildingContext menu)
        {
            // Subscribe and unsubscribe are checked independently, so both can appear together.
            // They are the only items here that carry icons.
            if (menu.Model.SubscribeVisible())
            {
                menu.AddItem("miSubscribe")
                    .WithHeader(Client.Properties.Resources.MenuSubscribe)
                    .WithIcon(Icons.Instance.SubscribeIcon)
                    .WithCommand(menu.Model.SubscribeCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithUnSubscribeCommand(this DocumentFilesMenuBuildingContext menu)
        {
            if (menu.Model.UnsubscribeVisible())
            {
                menu.AddItem("miUnSubscribe")
                    .WithHeader(Client.Properties.Resources.MenuUnsubscribe)
                    .WithIcon(Icons.Instance.UnsubscribeIcon)
                    .WithCommand(menu.Model.UnsubscribeCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithFreezing(this DocumentFilesMenuBuildingContext menu)
        {
            // Freeze and unfreeze are mutually exclusive here. When freeze is visible, unfreeze is
            // not added even if its own check would pass.
            if (menu.Model.FreezeVisible())
            {
                menu.AddItem("miFreeze")
                    .WithHeader(Client.Properties.Resources.MenuFreeze)
                    .WithCommand(menu.Model.FreezeCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }
            else if (menu.Model.UnfreezeVisible())
            {
                menu.AddItem("miUnfreeze")
                    .WithHeader(Client.Properties.Resources.MenuUnfreeze)
                    .WithCommand(menu.Model.UnfreezeCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithLockCommand(this DocumentFilesMenuBuildingContext menu)
        {
            if (menu.Model.LockVisible())
            {
                menu.AddItem("miLock")
                    .WithHeader(Client.Properties.Resources.MenuLock)
                    .WithCommand(menu.Model.LockCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithCopyLinkCommand(this DocumentFilesMenuBuildingContext menu)
        {
            if (menu.Model.CopyLinkVisible())
            {
                menu.AddItem("miCopyLink")
                    .WithHeader(Resources.CopyLink)                    
                    .WithCommand(menu.Model.CopyLinkCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes); 
            }

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithShowPropertiesDialogCommand(this DocumentFilesMenuBuildingContext menu)
        {
            // Visibility comes from the model's ShowPropertiesDialog method.
            if (menu.Model.ShowPropertiesDialog())
            {
                menu.AddItem("miShowPropertiesDialog")
                    .WithHeader(Client.Properties.Resources.MenuProperties)
                    .WithCommand(menu.Model.ShowPropertiesDialogCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithShowChatDialogCommand(this DocumentFilesMenuBuildingContext menu)
        {
            if (menu.Model.ShowChatDialogVisible())
            {
                menu.AddItem("miShowChatDialog")
                    .WithHeader(Resources.CreateChatCommandCaption)
                    .WithCommand(menu.Model.ShowChatCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }
            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithRemoveSourceFileCommand(this DocumentFilesMenuBuildingContext menu)
        {
            // No visibility check and no header are set here. The item is always added when
            // called, with the selection as its parameter.
            menu.AddItem("miRemoveSourceFile")
                .WithCommand(menu.Model.RemoveSourceFileCommand)
                .WithCommandParameter(menu.Model.SelectedNodes);

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithOpenSourceFileCommand(this DocumentFilesMenuBuildingContext menu)
        {
            // Bound to the default-application open command, with no header or parameter set here.
            menu.AddItem("miOpenSourceFile")
                .WithCommand(menu.Model.OpenFileCommandContainer.OpenFileWithDefaultAppCommand);
            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithOpenWithCommand(this DocumentFilesMenuBuildingContext menu)
        {
            // Delegates to the model's open-file container, which adds its own items to this
            // context directly.
            menu.Model.OpenFileCommandContainer.BuildOpenWith(menu);
            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithCopyFileCommand(this DocumentFilesMenuBuildingContext menu)
        {
            // This group uses an early return instead of wrapping the item in the if. Note the
            // model's method is spelled CopyFileVisble.
            if (!menu.Model.CopyFileVisble())
                return menu;

            menu.AddItem("miCopyFileCommand")
                .WithHeader(VisualElements.Properties.Resources.CopyString)
                .WithCommand(menu.Model.CopyFileCommand)
                .WithCommandParameter(menu.Model.SelectedNodes);

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithPasteFileCommand(this DocumentFilesMenuBuildingContext menu)
        {
            // Called from BuildMenu before the selection check, so the parameter passed below may
            // be null.
            if (!menu.Model.PasteFileVisible())
                return menu;

            menu.AddItem("miPasteFileCommand")
                .WithHeader(Client.Properties.Resources.PasteFileCommandHeader)
                .WithCommand(menu.Model.PasteFileCommand)
                .WithCommandParameter(menu.Model.SelectedNodes);

            return menu;
        }

        public static DocumentFilesMenuBuildingContext WithCutFileCommand(this DocumentFilesMenuBuildingContext menu)
        {
            if (!menu.Model.CutFileVisible())
                return menu;

            menu.AddItem("miCutFileCommand")
                .WithHeader(Client.Properties.Resources.CutFileCommandHeader)
                .WithCommand(menu.Model.CutFileCommand)
                .WithCommandParameter(menu.Model.SelectedNodes);

            return menu;
        }
        #endregion
    }
}
