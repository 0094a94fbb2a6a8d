/*
 * Describes a read-only task message: id, author, text, creation time, attachment ids, and its
 * data and synchronization states.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;


namespace Welletec.Pilot.ClientCore
{
    public interface ITaskMessage
    {
        Guid Id { get; }
        INPerson Author { get; }
        string Text { get; }
        DateTime Created { get; }
        IEnumerable<Guid> Attachments { get; }
        DataState DataState { get; }
        SynchronizationState SynchronizationState { get; }
    }
}
