/*
 * Observes data objects from the repository passed to Watch and exposes the current settings
 * object.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer
{
    public interface ISettingsWatcher : IDisposable, IObserver<IDataObject>
    {
        void Watch(IObjectsRepository repository);
        IDataObject Settings { get; }
    }
}
