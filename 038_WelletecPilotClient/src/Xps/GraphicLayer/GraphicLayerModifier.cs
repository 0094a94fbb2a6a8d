/*
 * Writes edits and deletions of graphic layer elements back to a document object's attached files
 * through repository modifiers. SaveGraphicLayerElement stores the element first. If a handler is
 * attached, it then raises WasChangedGraphicLayersElement and writes nothing itself. Otherwise it
 * opens a modifier and calls Apply. Apply and DeleteGraphicLayerElement find files by name
 * substring in _actualObject.Files. Notify replaces _actualObject with a freshly read object on
 * Touched notifications, so later lookups see the current file list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.Xps.GraphicLayer
{
    internal class GraphicLayerModifier : IGraphicLayerModifier, IObjectsListener, IDispatchingListener
    {
        private IDocumentObject _actualObject;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IContext _contextWrapper;
        public event EventHandler WasChangedGraphicLayersElement;
        /// <summary>
        /// Holds the element from the last SaveGraphicLayerElement call. Apply reads it, so a save
        /// must come before any Apply call.
        /// </summary>
        private GraphicLayerElement _changedGraphicLayerElement;

        public GraphicLayerModifier(IDocumentObject actualObject, IContext contextWrapper, IContextThreadDispatcher dispatcher)
        {
            _actualObject = actualObject;
            _dispatcher = dispatcher;
            _contextWrapper = contextWrapper;
            // Subscribing to this object's id is what lets Notify refresh _actualObject.
            contextWrapper.GetRepository().Subscribe(new[] { actualObject.Id }, this);
        }

        public IContextThreadDispatcher Dispatcher { get { return _dispatcher; } }

        public void SaveGraphicLayerElement(GraphicLayerElement element)
        {
            _changedGraphicLayerElement = element;
            // When a handler is attached, the save stops after raising the event. Because the
            // element was stored first, a handler that calls Apply sees it.
            if (WasChangedGraphicLayersElement != null)
            {
                WasChangedGraphicLayersElement.Invoke(this, EventArgs.Empty);
                return;
            }
                
            var modifier = _contextWrapper.GetRepository().NewModifier();
            var documentObjectChangeBuilder = modifier.EditObject(_actualObject.Id);
            // If Apply finds no matching file, the modifier is never applied and the repository
            // stays unchanged.
            if (Apply(documentObjectChangeBuilder))
                modifier.Apply();
        }

        public bool Apply(object obj)
        {
            // Any argument that is not an IObjectChangeBuilder is rejected with false.
            var objectChangeBuilder = obj as IObjectChangeBuilder;
            if (objectChangeBuilder == null)
                return false;
            
            var fileStorage = _contextWrapper.GetFileStorage();
            // The first file whose name contains the element's file name wins, and any further
            // matches are ignored.
            var graphicLayerFile = _actualObject.Files
                .FirstOrDefault(f => f.Name.Contains(_changedGraphicLayerElement.GetFileName()));

            if (graphicLayerFile == null) return false;

            var documentInfo = CreateDocumentInfo(_changedGraphicLayerElement, graphicLayerFile.Name, graphicLayerFile.Created);

            // The found file keeps its id, name and creation time but receives the newly
            // serialized content.
            objectChangeBuilder.AddOrReplaceFile(documentInfo, graphicLayerFile.Id, fileStorage);

            return true;
        }

        public void DeleteGraphicLayerElement(GraphicLayerElement element)
        {
            var modifier = _contextWrapper.GetRepository().NewModifier();
            var documentObjectChangeBuilder = modifier.EditObject(_actualObject.Id);
            // A file matches on either the element's file name or its ContentId text. The query is
            // lazy and runs during the foreach. With no matches, an empty edit is still applied.
            var graphicLayerFiles = _actualObject.Files
                .Where(f => f.Name.Contains(element.GetFileName()) ||
                            f.Name.Contains(element.ContentId.ToString()));
            foreach (var file in graphicLayerFiles)
                documentObjectChangeBuilder.DeleteFile(file.Id);

            modifier.Apply();
        }

        public static DocumentInfo CreateDocumentInfo(GraphicLayerElement graphicLayerElement, string fileName, DateTime created)
        {
            // A single UtcNow reading fills both trailing timestamps, so they are equal.
            var now = DateTime.UtcNow;
            // The element is serialized once here, and the lambda hands back this same stream on
            // every call.
            var stream = graphicLayerElement.Serialize();
            return new DocumentInfo(fileName, () => stream, created, now, now);
        }

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Other notification types are ignored; the object is re-read only on Touched.
            if (notificationType != NotificationType.Touched) return;
            var repository = _contextWrapper.GetRepository();
            _actualObject = new DocumentObject(repository.GetObject(_actualObject.Id), true);
        }
    }
}
