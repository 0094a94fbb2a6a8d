/*
 * A no-op implementation of the render commands extender. It adds no toolbar, context-menu or
 * graphic-layer commands, holds no data object and provides no render handler. Its hot-key list is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Sdk
{
    public class EmptySdkRenderCommandsExtender : ISdkRenderCommandsExtender
    {
        public Welletec.Pilot.SDK.IDataObject DataObject => null;
        public DateTime SelectedVersion => DateTime.MinValue;
        /// <summary>
        /// Handlers are discarded on add, so this event never fires for anyone.
        /// </summary>
        public event EventHandler DataObjectChangedEvent
        {
            add { }
            remove { }
        }

        public void ExtendXpsRenderToolbarCommands(IToolbarBuilder toolbarBuilder, bool isDocumentLoaded)
        {
        }

        public void ExtendXpsRenderContextMenuCommands(IContextMenuBuilder contextMenuBuilder, Point clickPoint, int pageNumber)
        {
        }

        public void ExtendGraphicLayerContextMenuCommands(IContextMenuBuilder contextMenuBuilder, Guid elementId, Guid contentId)
        {
        }

        /// <summary>
        /// Ignores the given object and version; DataObject and SelectedVersion keep returning
        /// their fixed values.
        /// </summary>
        public void SetDataObjectWithVersion(Welletec.Pilot.SDK.IDataObject dataObject, DateTime selectedVersion)
        {
        }

        public ISdkRenderHandler GetSdkRenderHandler()
        {
            return null;
        }

        public IEnumerable<ExtensionInputBinding> GetExtensionHotKeys()
        {
            // Returns an empty array rather than null, so callers can enumerate the result
            // directly.
            return Array.Empty<ExtensionInputBinding>();
        }
		}
}
