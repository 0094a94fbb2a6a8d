/*
 * Declares two tree-view contracts. The first is a favorites node that carries a settable position
 * index. The second is the navigation tree's context menu model, which combines the shared context
 * menu and task template models and adds an expand-to-open-folder command with a flag.
 */
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.TasksNext.Templates;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using System;
using System.Windows;
using System.Windows.Input;
using ITaskTemplateViewModel = Welletec.Pilot.Client.Tasks.TaskTemplates.ITaskTemplateViewModel;

namespace Welletec.Pilot.Client.Controls.NavigationTreeView
{
    public interface IFavoritesNodeViewModel
    {
        int Index { get; set; }
    }

    /// <summary>
    /// It has no access modifier, so it is internal and visible only inside this assembly.
    /// </summary>
    interface INavigationTreeViewContextMenuModel : IContextMenuModel, ITaskTemplateViewModel
    {
        ICommand ExpandToOpenFolderCommand { get; }

        bool IsExpandToOpenFolder { get; }

    }
}
