/*
 * Bridges SDK extensions into the viewer. It holds the current data object and selected version,
 * raises an event when they change, and lets extensions add toolbar commands, page and graphic
 * layer context menu commands, a render handler and hot keys.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;
using IDataObject = Welletec.Pilot.SDK.IDataObject;

namespace Welletec.Pilot.XpsRender.Sdk
{
    public interface ISdkRenderCommandsExtender
    {
        IDataObject DataObject { get; }
        DateTime SelectedVersion { get; }

        event EventHandler DataObjectChangedEvent;

        void ExtendXpsRenderToolbarCommands(IToolbarBuilder toolbarBuilder, bool isDocumentLoaded);
        void ExtendXpsRenderContextMenuCommands(IContextMenuBuilder contextMenuBuilder, Point clickPoint, int pageNumber);
        void ExtendGraphicLayerContextMenuCommands(IContextMenuBuilder contextMenuBuilder, Guid elementId, Guid contentId);
        void SetDataObjectWithVersion(IDataObject dataObject, DateTime selectedVersion);
        ISdkRenderHandler GetSdkRenderHandler();
        IEnumerable<ExtensionInputBinding> GetExtensionHotKeys();
    }
}
