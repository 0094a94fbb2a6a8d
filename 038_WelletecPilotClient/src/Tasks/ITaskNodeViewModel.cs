/*
 * A task node as seen by lists: its stored object, title, kind and synchronization state, with a
 * settable selection flag.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks
{
    public interface ITaskNodeViewModel
    {
        IObject StorageItem { get; }

        bool IsSelected { get; set; }

        string Title { get; }

        TaskKind Kind { get; }

        SynchronizationState SynchronizationState { get; }
    }
}
