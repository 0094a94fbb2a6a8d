/*
 * Holds what a fullscreen document view shares. It has Prism commands for entering and leaving
 * fullscreen and for left/right navigation, plus the context, dialogs, multi-select, list view
 * model, extensions, render commands, XPS viewer SDK and long-process dialogs. Document switches
 * arrive through DocumentChanged with a DocumentUserControl.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.FullscreenView
{
    public interface IFullscreenContextStore
    {
        /// <summary>
        /// Both commands are typed with ScrollPosition, so the scroll position travels as the
        /// command parameter when entering and when leaving fullscreen.
        /// </summary>
        DelegateCommand<ScrollPosition> FullScreenOnCommand { get; }
        DelegateCommand<ScrollPosition> FullScreenOffCommand { get; }
        DelegateCommand ShowNavigationCommand { get; }
        DelegateCommand NavigateLeftCommand { get; }
        DelegateCommand NavigateRightCommand { get; }

        IContextWrapper ContextWrapper { get; }
        IDialogService DialogService { get; }
        IMultiSelectManager MultiSelectManager { get; }
        IFullscreenListViewModel FullscreenListViewModel { get; }
        IExtensionsObserver ExtensionsObserver { get; }
        ISdkRenderCommandsExtender SkdRenderCommandsExtender { get; }
        IXpsViewerSdk XpsViewerSdk { get; }
        ILongProcessDialogManager LongProcessDialogManager { get; }
        /// <summary>
        /// The only settable member; every service and command reference is read-only.
        /// </summary>
        bool FullscrenModeEnabled { get; set; }
        List<ToolbarItem> GetToolbarItems();
        void DocumentChanged(DocumentUserControl newDoc);
        /// <summary>
        /// directoryId is an optional nullable Guid defaulting to null, so callers may close
        /// without naming a directory.
        /// </summary>
        void CloseFullscreen(Guid? directoryId = null);
    }
}
