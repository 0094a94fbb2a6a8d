/*
 * Describes a task message: its author, text, creation time and attachment ids, plus its data
 * state and synchronization state.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;
using Welletec.Pilot.ClientCore;
using SynchronizationState = Welletec.Pilot.LocalStorage.SynchronizationState;
using Welletec.Pilot.ProjectionsRepository;
using ITaskMessage = Welletec.Pilot.SDK.ITaskMessage;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginTaskMessage : MarshalByRefObject, ITaskMessage
    {
        public Guid Id { get; set; }
        public IPerson Author { get; set; }
        public string Text { get; set; }
        public DateTime Created { get; set; }
        public IEnumerable<Guid> Attachments { get; set; }
        public DataState DataState { get; set; }
        /// <summary>
        /// Through the aliases above, SynchronizationState resolves to the LocalStorage type and
        /// ITaskMessage to the SDK interface, whatever the other imported namespaces declare.
        /// </summary>
        public SynchronizationState SynchronizationState { get; set; }
    }
}
