/*
 * Tracks extension objects by mapping each object id to the id of the first file in its actual
 * file snapshot, and passes the changes on to a listener. An object is added only once, and only
 * if it has a file. Updates are reported only for tracked objects whose first file id has changed.
 * Removals pass on the last file id that was recorded. The dictionary is the shared state that
 * stops the listener from getting duplicate or stale notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Common.ObjectsWatcher;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Extensions
{
    internal partial class ExtensionsWatcher : ObjectsWatcher
    {
        private readonly IExtensionWatcherListener _listener;
        private readonly Dictionary<Guid, Guid> _extensions = new Dictionary<Guid, Guid>();


        protected override void HandleAdded(IObject obj)
        {
            if (_extensions.ContainsKey(obj.Id))
                return;

            var file = GetActualFile(obj);
            if (file == null)
                return;

            _extensions[obj.Id] = file.Id;
            _listener.OnAdded(obj.Id, file.Id);
        }

        protected override void HandleUpdated(IObject obj)
        {
            Guid actualFileId;
            if (_extensions.TryGetValue(obj.Id, out actualFileId))
            {
                var file = GetActualFile(obj);
                if (file != null && file.Id != actualFileId)
                {
                    _extensions[obj.Id] = file.Id;
                    _listener.OnUpdated(obj.Id, file.Id);
                }
            }
        }

        protected override void HandleRemoved(Guid id)
        {
            Guid actualFileId;
            if (_extensions.TryGetValue(id, out actualFileId))
            {
                _extensions.Remove(id);
                _listener.OnRemoved(id, actualFileId);
            }
        }

        private INFile GetActualFile(IObject obj)
        {
            // An empty snapshot gives null, so HandleAdded skips the object and HandleUpdated
            // ignores the change, keeping the old file id.
            return obj.ActualFileSnapshot.Files.FirstOrDefault();
        }

        private void OnWatcherInitialized(object sender, EventArgs args)
        {
            _listener.OnInitialized();
        }
        
    }
}
