/*
 * Saves an edited facsimile as a file of a repository object, and keeps its copy of that object
 * current. The constructor subscribes to repository notifications for the object, and Notify
 * reloads the object on updates. SaveFacsimile stores the facsimile and then takes one of two
 * paths. If WasChangedFacsimilies has handlers, it raises that event and leaves the write to them.
 * Otherwise it creates a modifier, applies the change itself and commits it. Apply reads the
 * stored facsimile, so it needs a SaveFacsimile first.
 */
namespace Welletec.Pilot.Client.Xps.Facsimile
{
    using System;
    using System.Linq;
    using Welletec.Pilot.ClientCore;
    using Welletec.Pilot.ProjectionsRepository;
    using Welletec.Pilot.Core;
    using Welletec.Pilot.LocalStorage;
    using Welletec.Pilot.XpsRender.Facsimile;

    internal class FacsimileModifier : IFacsimileModifier, IObjectsListener
    {
        private readonly IProjectionsRepository _projectionRepository;
        private readonly IFileStorage _fileStorage;
        private ICacheObject _actualObject;
        /// <summary>
        /// Null until SaveFacsimile runs.
        /// </summary>
        private Facsimile _changedFacsimile;

        public event EventHandler WasChangedFacsimilies;

        public FacsimileModifier(IProjectionsRepository projectionRepository, IFileStorage fileStorage, ICacheObject actualObject)
        {
            _projectionRepository = projectionRepository;
            _fileStorage = fileStorage;
            _actualObject = actualObject;
            _projectionRepository.Subscribe(new[] { actualObject.Id }, this);
        }

        #region Implementation of IFacsimileModifier

        public void SaveFacsimile(Facsimile facsimile)
        {
            _changedFacsimile = facsimile;
            // When any handler is attached, nothing is written here. Handlers receive only the
            // sender and EventArgs.Empty.
            if (WasChangedFacsimilies != null)
            {
                WasChangedFacsimilies(this, EventArgs.Empty);
                return;
            }

            var modifier = _projectionRepository.NewModifier();
            var builder = modifier.EditObject(_actualObject.Id);
            Apply(builder);
            modifier.Apply();
        }

        #endregion

        public void Apply(object builder)
        {
            var objectChangeBuilder = builder as IObjectChangeBuilder;
            if (objectChangeBuilder == null)
            {
                return;
            }

            // The object is reloaded so that the file lookup sees its current files rather than
            // the ones known at construction.
            _actualObject = new CacheObject(_projectionRepository.GetObject(_actualObject.Id));
            
            // The match on file name is exact and case-sensitive. When no file has that name, file
            // is null.
            var file = _actualObject.Files.FirstOrDefault(f => f.Name.Equals(_changedFacsimile.GetFileName()));

            var doc = CreateDocumentInfo(_changedFacsimile);
            objectChangeBuilder.AddOrReplaceFile(doc, objectChangeBuilder.FindFileByBodyId(file), _fileStorage);
        }

        public static DocumentInfo CreateDocumentInfo(Facsimile facsimile)
        {
            var stream = facsimile.Serialize();
            // The facsimile is serialized once, here. The delegate returns that same stream on
            // every call, and all three timestamps are the current UTC time.
            return new DocumentInfo(facsimile.GetFileName(), () => stream, DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow);
        }

        public void Notify(System.Collections.Generic.IEnumerable<System.Guid> ids, NotificationType notificationType)
        {
            if (notificationType != NotificationType.Updated)
            {
                return;
            }

            var objects = ids.ToList();
            // Notifications that do not include this object's id are ignored.
            if (objects.All(id => id != _actualObject.Id))
            {
                return;
            }

            _actualObject = new CacheObject(_projectionRepository.GetObject(_actualObject.Id));
        }
    }
}
