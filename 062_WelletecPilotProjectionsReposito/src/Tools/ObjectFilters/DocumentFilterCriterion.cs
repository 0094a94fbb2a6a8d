/*
 * Filters objects by user state: normally an object matches when one of its states is in a given
 * set, and inverted mode matches objects holding none of them. States come from the object's
 * user-state attributes and from the first XPS- or PDF-like file of each file snapshot. Transition
 * tables are read through a loader built lazily from repository metadata. Metadata notifications
 * and context or repository initialization drop the loader, so the next check rebuilds it. Dispose
 * unsubscribes from each repository this instance subscribed to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using MetadataStateDataLoader = Welletec.Pilot.Core.MetadataStateDataLoader;

namespace Welletec.Pilot.ProjectionsRepository.Tools.ObjectFilters
{
    public class DocumentFilterCriterion : IObjectFilterCriterion, IDisposable, IListener<INMetadata>, IDispatchingListener
    {
        /// <summary>
        /// Held as a delegate so that each check sees whichever repository the context returns at
        /// that moment.
        /// </summary>
        private readonly Func<IProjectionsRepository> _getRepository;
        /// <summary>
        /// Records each repository subscribed to, so each gets one subscription and Dispose can
        /// undo them all.
        /// </summary>
        private readonly HashSet<IProjectionsRepository> _subscribed = new HashSet<IProjectionsRepository>();
        private readonly HashSet<Guid> _userStates;
        private readonly bool _isInverted;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Null until first needed and again after any reset.
        /// </summary>
        private MetadataStateDataLoader _dataLoader;

        public DocumentFilterCriterion(IContext context, IContextThreadDispatcher dispatcher, IEnumerable<Guid> userStates, bool isInverted = false)
        {
            _getRepository = context.GetRepository;
            _userStates = new HashSet<Guid>(userStates);
            _isInverted = isInverted;
            _dispatcher = dispatcher;
            context.Initialized += ContextInitialized;
        }

        #region Implementation of IDispatchingListener

        public IContextThreadDispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        #endregion

        #region Implementation of IObjectFilterCriterion

        public bool ObjectMatches(IObject @object)
        {
            // Without a ready repository nothing can be judged, so the object is rejected in both
            // modes.
            if (!InitDataLoader())
                return false;

            var objectStates = new HashSet<Guid>();
            var visitedTransitions = new HashSet<Guid>();
            var attributes = @object.Type.Attributes.Where(a => a.Type == MAttrType.UserState);
            foreach (var attribute in attributes)
            {
                DValue value;
                if (@object.Attributes.TryGetValue(attribute.Name, out value))
                {
                    if (value.GuidValue.HasValue)
                        objectStates.Add(value.GuidValue.Value);
                }

                // In normal mode, the state ids that key the attribute's state-machine transition
                // table are gathered for the fallback check below.
                if (!_isInverted)
                {
                    var attributeWithStateMachineCfg = attribute.ParsedConfiguration();
                    var sm = _dataLoader.GetStateMachine(attributeWithStateMachineCfg.UserStateConfiguration.StateMachineId);
                    foreach (var transitionByStateId in sm.StateTransitions)
                    {
                        visitedTransitions.Add(transitionByStateId.Key);
                    }
                }
            }

            if (@object.Type.HasFiles)
            {
                var snapshots = new List<INFilesSnapshot> { @object.ActualFileSnapshot };
                snapshots.AddRange(@object.PreviousFileSnapshots);
                foreach (var snapshot in snapshots)
                {
                    // Only the first XPS- or PDF-like file in a snapshot contributes its state; a
                    // snapshot without one adds nothing.
                    var file = snapshot.Files.FirstOrDefault(x => x.Name.IsXpsOrPdfAlike());
                    if (file != null)
                    {
                        objectStates.Add(file.StateId);
                    }
                }

                if (!_isInverted)
                {
                    var stateMachineId = @object.Type.StateMachineId;
                    if (stateMachineId != Guid.Empty)
                    {
                        var sm = _dataLoader.GetStateMachine(stateMachineId);
                        foreach (var transitionByStateId in sm.StateTransitions)
                        {
                            visitedTransitions.Add(transitionByStateId.Key);
                        }
                    }
                }
            }

            // Example with filter {A}: an object in state A returns true normally and false when
            // inverted. An object in state B returns true when inverted. Normally it returns false
            // if A keys a transition in one of its state machines, and true otherwise.
            objectStates.IntersectWith(_userStates);
            if (objectStates.Any())
                return !_isInverted;

            // Reached only when no state matched: in normal mode the object is excluded if its
            // machines know a wanted state it is not in, while objects whose machines never
            // mention one still pass.
            if (!_isInverted)
            {
                visitedTransitions.IntersectWith(_userStates);
                if (visitedTransitions.Any())
                    return false;
            }

            return true;
        }

        public bool ObjectFileSnapshotMatches(IObject @object, INFilesSnapshot filesSnapshot)
        {
            if (!InitDataLoader())
                return false;

            var file = filesSnapshot.Files.FirstOrDefault(x => x.Name.IsXpsOrPdfAlike());
            // A snapshot with no XPS- or PDF-like file has no state to test, so it passes in both
            // modes.
            if (file == null)
                return true;

            var state = file.StateId;
            if (_userStates.Contains(state))
                return !_isInverted;

            // Same fallback as in ObjectMatches, limited to the type's own state machine.
            if (!_isInverted)
            {
                var stateMachineId = @object.Type.StateMachineId;
                if (stateMachineId != Guid.Empty)
                {
                    var visitedTransitions = new HashSet<Guid>(_dataLoader.GetStateMachine(stateMachineId).StateTransitions.Keys);
                    visitedTransitions.IntersectWith(_userStates);
                    if (visitedTransitions.Any())
                        return false;
                }
            }

            return true;
        }
        #endregion

        #region Implementation of IListener<INMetadata>

        /// <summary>
        /// Any metadata change invalidates the cached loader; the next check rebuilds it.
        /// </summary>
        public void Notify(IEnumerable<INMetadata> e)
        {
            ClearDataLoader();
        }

        #endregion

        private void ClearDataLoader()
        {
            _dataLoader = null;
        }

        private bool InitDataLoader()
        {
            if (_dataLoader != null)
                return true;

            var repository = _getRepository();
            if (repository == null)
                return false;

            // HashSet.Add returns false for a repository already seen, so Subscribe runs once per
            // repository instance.
            if (_subscribed.Add(repository))
                repository.Subscribe(this);

            if (!repository.IsInitialized)
            {
                // Checks fail until the repository reports initialization; the handler then
                // unhooks itself and clears the loader.
                repository.Initialized += RepositoryInitialized;
                return false;
            }

            var metadata = _getRepository().GetMetadata();
            // The lambda captures this metadata snapshot, so the loader keeps seeing it until the
            // next reset.
            _dataLoader = new MetadataStateDataLoader(() => metadata);
            return true;
        }

        private void RepositoryInitialized(object sender, EventArgs e)
        {
            var repository = (IProjectionsRepository)sender;
            repository.Initialized -= RepositoryInitialized;
            ClearDataLoader();
        }

        private void ContextInitialized(object sender, EventArgs e)
        {
            var context = (IContext)sender;
            context.Initialized -= ContextInitialized;
            ClearDataLoader();
        }

        public void Dispose()
        {
            foreach (var repository in _subscribed)
                repository.Unsubscribe(this);
        }
    }
}
