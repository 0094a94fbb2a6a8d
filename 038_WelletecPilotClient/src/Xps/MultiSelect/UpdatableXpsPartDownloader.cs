/*
 * An XPS part downloader that keeps its object current while the downloader is alive. On creation
 * it subscribes through the context dispatcher to repository notifications for the object's id. On
 * each Update notification it replaces _actualObject with the object's current Source from the
 * repository, and every other notification type is ignored.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.GraphicLayer;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Xps.MultiSelect
{
  internal class UpdatableXpsPartDownloader : XpsPartDownloader, IObjectsListener
  {
    private readonly IProjectionsRepository _repository;

    public UpdatableXpsPartDownloader(
      INObject actualObject,
      IFileLoadOperationFactory factory,
      IProjectionsRepository repository,
      IGraphicElementContentFactory graphicElementContentFactory,
      IContextThreadDispatcher dispatcher)
      : base(actualObject, factory, graphicElementContentFactory)
    {
      this._repository = repository;
      // The subscription is made through the dispatcher, so it happens on the dispatcher's context
      // thread and not the caller's.
      dispatcher.Invoke((Action) (() => this._repository.Subscribe((IEnumerable<Guid>) new Guid[1]
      {
        actualObject.Id
      }, (IObjectsListener) this)));
    }

    public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
    {
      if (notificationType != NotificationType.Update)
        return;
      this._actualObject = this._repository.GetObject(this._actualObject.Id).Source;
    }
  }
}
