using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.ClientCore
{
    /// <summary>
    /// A tree or list node that shows one storage object: the object itself, its id (a shortcut's
    /// RealId is the id of the object it points at), its type, the current person's access to it
    /// (and whether it is secret) and the values the lists show in their columns.
    /// </summary>
    public interface IObjectNodeViewModel : INodeViewModel, INavigationAwareNode<Guid>, Welletec.Pilot.Client.Common.ISynchronizationStateModel
    {
        IObject StorageItem { get; }
        Guid Id { get; }
        Guid RealId { get; }
        INType Type { get; }
        AccessLevel AccessLevel { get; }
        IReadOnlyList<INFile> Files { get; }
        DateTime Created { get; }
        string Author { get; }
        DateTime ModifiedDate { get; }
        bool IsDeleted { get; }
        DateTime? DeleteDate { get; }
        string DeleteUserName { get; }
        bool IsReadOnly { get; }
        bool IsSecret { get; }
        SynchronizationState SynchronizationState { get; }
        string Version { get; }
    }
}
