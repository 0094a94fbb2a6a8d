/*
 * An obsolete task view of a data object, passed by reference across application domains. It is
 * built around an IDataObject that the constructor requires and ToDataObject hands back. Every
 * other member is a plain settable property with no link to that object, so values such as Id or
 * Attributes are not read from it and can differ from it. PluginDataObject.SetTaskObject holds the
 * link in the other direction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.SDK;
using Welletec.Pilot.ClientCore;
using SynchronizationState = Welletec.Pilot.LocalStorage.SynchronizationState;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    [Obsolete]
    public class PluginTaskObject : MarshalByRefObject, ITaskObject
    {
        private readonly IDataObject _dataObject;

        public PluginTaskObject(IDataObject dataObject)
        {
            // A null data object throws ArgumentNullException, so ToDataObject never returns null.
            _dataObject = dataObject ?? throw new ArgumentNullException(nameof(dataObject));
        }

        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public IType Type { get; set; }
        public IPerson Initiator { get; set; }
        public IPerson Executor { get; set; }
        public IPerson Creator { get; set; }
        public DateTime Created { get; set; }
        public IDictionary<string, object> Attributes { get; set; }
        public ReadOnlyCollection<Guid> Children { get; set; }
        public ReadOnlyCollection<Guid> InitiatorAttachments { get; set; }
        public ReadOnlyCollection<Guid> ExecutorAttachments { get; set; }
        public State State { get; set; }
        public DataState DataState { get; set; }
        public SynchronizationState SynchronizationState { get; set; }
        public Guid ChatId { get; set; }
        public bool IsVersion { get; set; }
        public ReadOnlyCollection<string> Tags { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DateTime DeadlineDate { get; set; }
        public DateTime DateOfAssignment { get; set; }
        public DateTime? DateOfCompletion { get; set; }
        public DateTime? DateOfStart { get; set; }
        public string DisplayTitle { get; set; }
        public bool IsAgreementTask { get; set; }
        public IEnumerable<IOrganisationUnit> Auditors { get; set; }

        /// <summary>
        /// Returns the same instance that was passed to the constructor.
        /// </summary>
        public IDataObject ToDataObject()
        {
            return _dataObject;
        }

        public TaskKind Kind { get; set; }
    }
}
