/*
 * Holds a search hit's page thumbnail, its node point and the object it was found in, and keeps
 * that object current. The constructor subscribes this item to the repository for the object's id.
 * Notify then fetches the object again and raises change events for it. Dispose unsubscribes the
 * current object's id, so it should be called once the item is no longer shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Imaging;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// A draft search hit: the page thumbnail, the object it was found in and the marked area of
    /// the page. The object is kept current while the repository reports it updated.
    /// </summary>
    public class ThumbnailItem : IObjectsListener, INotifyPropertyChanged, IDisposable
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private IObject _storageItem;

        public ThumbnailItem(BitmapSource icon, IObject storageItem, NodePoint point, IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            Icon = icon;
            Point = point;
            _storageItem = storageItem;
            _repository = repository;
            _dispatcher = dispatcher;
            // With no object, nothing is subscribed, and Notify and Dispose do nothing.
            if (storageItem != null)
                _repository.Subscribe(new[] { storageItem.Id }, this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public BitmapSource Icon { get; }

        public NodePoint Point { get; }

        public IObject StorageItem
        {
            get => _storageItem;
            private set
            {
                _storageItem = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StorageItem)));
                // Title is read from the object, so bindings to Title are told as well.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title)));
            }
        }

        public string Title => _storageItem?.Title;

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Only notifications with the Object flag that list this object's id go on; any other
            // kind is ignored.
            if (_storageItem == null || (notificationType & NotificationType.Object) == 0 || !ids.Contains(_storageItem.Id))
                return;
            // Replaces the held object with the repository's current copy for the same id.
            StorageItem = _repository.GetObject(_storageItem.Id);
        }

        public void Dispose()
        {
            if (_storageItem != null)
                _repository.Unsubscribe(new[] { _storageItem.Id }, this);
        }
    }
}
