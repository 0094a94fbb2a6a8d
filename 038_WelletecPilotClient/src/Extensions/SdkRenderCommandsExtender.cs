/*
 * Lets the loaded extensions add commands to the embedded document view of one object. Each Extend
 * method, and the hot-key lookup, asks the observer for the current services of one SDK interface,
 * wraps the view's builder in a plugin builder for each service, and lets the extension build into
 * it. The data object and version start from the object given at construction and are replaced
 * through SetDataObjectWithVersion, which raises DataObjectChangedEvent. All hot keys share one
 * command, which passes the pressed command's id to every hot-key extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.PluginLoader.ClientHost.Menu;
using Welletec.Pilot.PluginLoader.ClientHost.Toolbar;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.HotKey;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.SDK.Toolbar;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Sdk;
using IDataObject = Welletec.Pilot.SDK.IDataObject;
using IToolbarBuilder = Welletec.Pilot.VisualElements.Tools.IToolbarBuilder;

namespace Welletec.Pilot.Client.Extensions
{
    /// <summary>
    /// The loaded extensions' toolbar, context menus and hot keys in the embedded document view of
    /// one object. Extensions loaded later take part from the next build of the toolbar or menu.
    /// </summary>
    internal class SdkRenderCommandsExtender : ISdkRenderCommandsExtender
    {
        private readonly IExtensionsObserver _extensions;
        /// <summary>
        /// The single command behind every binding from GetExtensionHotKeys; it takes a string id,
        /// which OnHotKeyPressed hands to each hot-key extension.
        /// </summary>
        private readonly ICommand _hotKeyCommand;

        public SdkRenderCommandsExtender(IExtensionsObserver extensions, IObject obj)
        {
            _extensions = extensions;
            _hotKeyCommand = new DelegateCommand<string>(OnHotKeyPressed);
            DataObject = obj.Create();
            // The starting version is the creation time of the object's actual file snapshot.
            SelectedVersion = obj.ActualFileSnapshot.Created;
        }

        public IDataObject DataObject { get; private set; }

        public DateTime SelectedVersion { get; private set; }

        public event EventHandler DataObjectChangedEvent;

        public void ExtendXpsRenderToolbarCommands(IToolbarBuilder toolbarBuilder, bool isDocumentLoaded)
        {
            // One context is shared by every toolbar extension built in this pass.
            var context = new XpsRenderContext();
            foreach (var toolbar in _extensions.GetService<IToolbar<XpsRenderContext>>())
            {
                // The using disposes each plugin builder right after its extension's Build, before
                // the next extension starts.
                using (var builder = new PluginToolbarBuilder<XpsRenderContext>(toolbarBuilder, toolbar, context))
                {
                    toolbar.Build(builder, context);
                }
            }
        }

        public void ExtendXpsRenderContextMenuCommands(IContextMenuBuilder contextMenuBuilder, Point clickPoint, int pageNumber)
        {
            // Every menu extension sees the click point and page number of this one click.
            var context = new XpsRenderClickPointContext(clickPoint, pageNumber);
            foreach (var menu in _extensions.GetService<IMenu<XpsRenderClickPointContext>>())
            {
                using (var builder = new PluginMenuBuilder<XpsRenderClickPointContext>(contextMenuBuilder, menu, context))
                {
                    menu.Build(builder, context);
                }
            }
        }

        public void ExtendGraphicLayerContextMenuCommands(IContextMenuBuilder contextMenuBuilder, Guid elementId, Guid contentId)
        {
            var context = new GraphicLayerElementContext();
            foreach (var menu in _extensions.GetService<IMenu<GraphicLayerElementContext>>())
            {
                using (var builder = new PluginMenuBuilder<GraphicLayerElementContext>(contextMenuBuilder, menu, context))
                {
                    menu.Build(builder, context);
                }
            }
        }

        public void SetDataObjectWithVersion(IDataObject dataObject, DateTime selectedVersion)
        {
            DataObject = dataObject;
            SelectedVersion = selectedVersion;
            // Raised on every call, even when the new values equal the old ones.
            DataObjectChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        public ISdkRenderHandler GetSdkRenderHandler()
        {
            // The embedded view is handed no annotation callback.
            return null;
        }

        public IEnumerable<ExtensionInputBinding> GetExtensionHotKeys()
        {
            // Bindings are collected into a list right away, so AssignHotKeys runs once per call
            // rather than once per enumeration.
            var bindings = new List<ExtensionInputBinding>();
            foreach (var hotKey in _extensions.GetService<IHotKey<XpsRenderContext>>())
            {
                using (var hotKeyCollection = new PluginHotKeysCollection())
                {
                    hotKey.AssignHotKeys(hotKeyCollection);
                    // Item1 and Item2 become the gesture's key and modifiers, and Item3 goes into
                    // the binding alongside the shared command.
                    bindings.AddRange(hotKeyCollection.HotKeys
                        .Select(x => new ExtensionInputBinding(_hotKeyCommand, new KeyGesture(x.Item1, x.Item2), x.Item3)));
                }
            }
            return bindings;
        }

        private void OnHotKeyPressed(string commandId)
        {
            var context = new XpsRenderContext();
            // Every hot-key extension hears every press with the same new context and is given
            // only the commandId to tell the presses apart.
            foreach (var hotKey in _extensions.GetService<IHotKey<XpsRenderContext>>())
                hotKey.OnHotKeyPressed(commandId, context);
        }
    }
}
