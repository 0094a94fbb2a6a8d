/*
 * Describes a task message with its author, text, creation time and attachment ids. The
 * SynchronizationState alias fixes which namespace's type the property uses.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using SynchronizationState = Welletec.Pilot.LocalStorage.SynchronizationState;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.SDK
{
    public interface ITaskMessage
    {
        Guid Id { get; }
        IPerson Author { get; }
        string Text { get; }
        DateTime Created { get; }
        IEnumerable<Guid> Attachments { get; }
        DataState DataState { get; }
        SynchronizationState SynchronizationState { get; }
    }
}
