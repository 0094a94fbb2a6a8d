/*
 * Creates XPS/PDF part downloaders that keep their source object current. The factory passes its
 * arguments to UpdatableXpsOrPdfPartDownloader. That downloader subscribes to repository changes
 * for the object's id on the dispatcher thread. On object notifications it replaces the inherited
 * _actualObject with the repository's current source.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.GraphicLayer;

namespace Welletec.Pilot.Client.Xps.MultiSelect
{
    public class UpdatableXpsOrPdfPartDownloaderFactory : IXpsPartDownloaderFactory
    {
        public IXpsPartDownloader Create(INObject actualObject, IFileLoadOperationFactory factory, IProjectionsRepository repository, IGraphicElementContentFactory graphicElementContentFactory, IContextThreadDispatcher dispatcher)
        {
            return new UpdatableXpsOrPdfPartDownloader(actualObject, factory, repository, graphicElementContentFactory, dispatcher);
        }
    }

    internal class UpdatableXpsOrPdfPartDownloader : XpsOrPdfPartDownloader, IObjectsListener, IDispatchingListener
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;

        public UpdatableXpsOrPdfPartDownloader(INObject actualObject, IFileLoadOperationFactory factory, IProjectionsRepository repository, IGraphicElementContentFactory graphicElementContentFactory, IContextThreadDispatcher dispatcher) 
            : base(actualObject,factory,graphicElementContentFactory)
        {
            _repository = repository;
            _dispatcher = dispatcher;
            // The subscription is made through dispatcher.Invoke, so the repository call runs on
            // the dispatcher's thread.
            dispatcher.Invoke(() => _repository.Subscribe(new []{actualObject.Id}, this));
        }

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            if (notificationType == NotificationType.Object)
            {
                // Only object notifications refresh the source. The ids are not checked because
                // the subscription covers this single object id.
                _actualObject = _repository.GetObject(_actualObject.Id).Source;
            }
        }
    }
}
