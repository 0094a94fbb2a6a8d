/*
 * Drives task state transitions in a parent–child hierarchy: it completes or revokes a parent when
 * its flagged children reach those states, moves completed parents back to their starting state,
 * and starts tasks and workflow stages with computed deadlines. Each state change goes through
 * MakeTransition or StartNextTaskCoreAsync, which edit the state attribute through the shared
 * modifier and save a history item for task types. After MakeTransition edits an object it
 * re-reads it from the backend, so callers pass INObject by ref or receive a fresh copy. Parents
 * are marked for potential change before they are inspected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using MetadataStateDataLoader = Welletec.Pilot.Core.MetadataStateDataLoader;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.AutomationScripts
{
    public abstract class TaskProcessorBase
    {
        protected readonly TypeCache _types;
        protected readonly IModifierBackend _backend;
        protected readonly MetadataStateDataLoader _stateDataLoader;
        private readonly IModifierBase _modifier;
        private readonly IAutomationLogger _logger;
        /// <summary>
        /// Maps a type name to the name of the state that counts as completion for that type; when
        /// the map is empty, any completion state known to the type cache is accepted.
        /// </summary>
        private readonly Dictionary<string, string> _completeTransitionRules;
        private readonly IAutomationServiceProvider _automationServiceProvider;
        
        protected TaskProcessorBase(TypeCache types, IModifierBackend backend, IModifierBase modifier, Dictionary<string, string> completeTransitionRules, IAutomationServiceProvider automationServiceProvider)
        {
            _types = types;
            _backend = backend;
            _modifier = modifier;
            _completeTransitionRules = completeTransitionRules;
            _automationServiceProvider = automationServiceProvider;
            // Metadata comes in through a delegate over the backend, and this one loader is shared
            // by every TransitionManager created in this class.
            _stateDataLoader = new MetadataStateDataLoader(() => _backend.GetMetadata());
            _logger = automationServiceProvider.GetService<IAutomationLogger>();
        }
        
        /// <summary>
        /// Walks up from obj: if its next-task state is a completion state, or revoked when
        /// canRevoke is true, it loads the parent. When every child agrees, it revokes or completes
        /// the parent, starts the following stage if the parent is a workflow stage that already
        /// had a state, and recurses upward. The revoke branch is tried first and returns early.
        /// The original obj is returned on every path, never the updated parent.
        /// </summary>
        protected async Task<INObject> TryAutoCompleteParentRecursiveAsync(INObject obj, bool canRevoke)
        {
            if (obj.ParentId == Guid.Empty)
                return obj;
            
            var state = obj.GetNextTaskState();
            // A child that is neither completed nor revoked cannot affect anything above it, so
            // the walk stops here.
            if (IsCompleteParentState(state, canRevoke) == CompleteState.None)
                return obj;
            var parent = await _backend.GetObjectAsync(obj.ParentId);
            _modifier.MarkForPotentialChange(parent);
            var children = parent.Children.Select(c => _backend.GetObject(c.ObjectId)).ToList();
            // Read before the transition so that a stage that was never started (NONE state) does
            // not start its successor.
            var prevState = parent.GetNextTaskState();
            //revoke
            if (canRevoke)
            {
                // Every child must be flagged autoCompleteParent and be in the revoked state; the
                // rule passed in always allows the revocation.
                if (children.All(c => IsReadyToCompleteParent(c, true) == CompleteState.Revoke) &&
                    RevokeNextTask(ref parent, (transition, values, _) => true))
                {
                    if(_types.ById(parent.TypeId).IsWorkflowStageType() && prevState != SystemStates.NONE_STATE_ID)
                        await StartNextStageAsync(parent);
                    parent = await TryAutoCompleteParentRecursiveAsync(parent, true);
                    return obj;
                }
            }
            //complete
            if (children.All(c => IsReadyToCompleteParent(c, false) == CompleteState.Complete) &&
                CompleteNextTask(ref parent))
            {
                if(_types.ById(parent.TypeId).IsWorkflowStageType() && prevState != SystemStates.NONE_STATE_ID)
                    await StartNextStageAsync(parent);
                parent = await TryAutoCompleteParentRecursiveAsync(parent, false);
            }
            return obj;
        }

        /// <summary>
        /// If the parent is in a completion state, moves it to the starting state of its state
        /// attribute and repeats for the grandparent; the walk stops at the first parent that is
        /// not completed or has no transition to its starting state.
        /// </summary>
        protected void TryRestartParentRecursive(ref INObject obj)
        {
            if (obj.ParentId == Guid.Empty)
                return;

            var parent = _backend.GetObject(obj.ParentId);
            _modifier.MarkForPotentialChange(parent);
            var parentState = parent.GetNextTaskState();
            if(!_types.IsCompletionState(parentState))
                return;
            var type = _types.ById(parent.TypeId);
            var stateAttribute = type.Attributes.FirstOrDefault(x => x.Name == "state");
            var transitionManager = new TransitionManager(_stateDataLoader);
            var startingState = transitionManager.GetStartingState(stateAttribute);

            // Only a transition from the current state straight to the starting state qualifies;
            // the acceptance rule always returns true.
            if (MakeTransition(ref parent, (t, _) => t.StateTo == startingState, (transition, values, arg3) => true))
            {
                TryRestartParentRecursive(ref parent);
            }
            
        }
        
        public bool CompleteNextTask(ref INObject obj)
        {
            // FindTransition picks the transition using the per-type rules given to the
            // constructor; the acceptance rule always returns true.
            return MakeTransition(ref obj, (transition, typeId) => FindTransition(transition, typeId, _completeTransitionRules), (transition, values, _) => true);
        }

        /// <summary>
        /// Looks only for a transition into the revoked system state; the caller's rule receives
        /// the transition, the object's attributes and the current person, and can veto it.
        /// </summary>
        public bool RevokeNextTask(ref INObject obj, Func<INTransition, IReadOnlyDictionary<string, DValue>, INPerson, bool> rule)
        {
            return MakeTransition(ref obj, (x, typeId) => x.StateTo.Equals(SystemStates.TASK_REVOKED_STATE_ID), rule);
        }
        
        /// <summary>
        /// If the type's name has an entry in transitionRules, only the transition to that named
        /// state matches; a type without an entry falls back to any completion state.
        /// </summary>
        private bool FindTransition(INTransition transition, int typeId, Dictionary<string, string> transitionRules)
        {
            if (transitionRules.Any())
            {
                var type = _types.ById(typeId);
                if (transitionRules.TryGetValue(type.Name, out var value))
                {
                    return transition.StateTo == _types.StateIdByName(value);
                }
            }

            return _types.IsCompletionState(transition.StateTo);
        }

        /// <summary>
        /// Finds the first transition out of the object's current next-task state that
        /// findTransition accepts, checks it with rule, then sets the state attribute to its target
        /// state. It returns false and leaves obj untouched when the type has no state attribute,
        /// no transition matches or the rule rejects the match. On success obj is replaced with a
        /// fresh copy from the backend.
        /// </summary>
        private bool MakeTransition(ref INObject obj, Func<INTransition, int, bool> findTransition, Func<INTransition, IReadOnlyDictionary<string, DValue>, INPerson, bool> rule)
        {
            var type = _types.ById(obj.TypeId);
            var stateAttribute = type.Attributes.FirstOrDefault(x => x.Name == "state");
            if (stateAttribute is null) return false;
            var transitionManager = new TransitionManager(_stateDataLoader);

            var state = obj.GetNextTaskState();

            var transitions = transitionManager.GetAllTransitions(state, stateAttribute);

            // When several transitions match, the order returned by the transition manager decides
            // which one is used.
            var transition = transitions.FirstOrDefault(x => findTransition(x, type.Id));
            if (transition is null || !rule(transition, obj.Attributes, _backend.CurrentPerson()))
                return false;

            var builder = _modifier
                .EditObject(obj)
                .SetAttribute(stateAttribute.Name, transition.StateTo);

            // History is recorded only for task types; other types get just the attribute edit.
            if (type.IsTaskType())
                builder.SaveHistoryItem();

            obj = _backend.GetObject(obj.Id); //Для определения времени изменения состояния пришлось извратится
            return true;
        }

        /// <summary>
        /// An object without the autoCompleteParent attribute, or with it set to zero, never counts
        /// toward completing or revoking its parent.
        /// </summary>
        private CompleteState IsReadyToCompleteParent(INObject obj, bool canRevoke)
        {

            if (!obj.Attributes.TryGetValue("autoCompleteParent", out var autoCompleteParentValue) ||
                (long) autoCompleteParentValue == 0)
            {
                return CompleteState.None;
            }

            var completeState = obj.GetNextTaskState();
            return IsCompleteParentState(completeState, canRevoke);
        }

        /// <summary>
        /// Gives Complete for any completion state, Revoke for the revoked state when canRevoke is
        /// true, Complete for the revoked state when canRevoke is false, and None for anything
        /// else.
        /// </summary>
        private CompleteState IsCompleteParentState(Guid state, bool canRevoke)
        {
            if (_types.IsCompletionState(state)) return CompleteState.Complete;

            var result = CompleteState.None;

            if (state == SystemStates.TASK_REVOKED_STATE_ID)
            {
                result = CompleteState.Revoke;
                if (!canRevoke)
                    return CompleteState.Complete;
            }
            return result;
        }

        /// <summary>
        /// Searches the workflow's children for the stage whose order follows the completed one.
        /// Revoked stages are skipped and the search moves on to the next order, a stage with no
        /// state is started, and any other state or a gap in the numbering ends the search.
        /// Example: completed order 2, stage 3 revoked, stage 4 unstarted, so stage 4 is started.
        /// </summary>
        protected async Task StartNextStageAsync(INObject completedStage)
        {
            var order = completedStage.GetNextTaskStageOrder();
            var workflow = await _backend.GetObjectAsync(completedStage.ParentId);
            var allStages = workflow.Children.Select(c => _backend.GetObject(c.ObjectId)).ToList();
            // The loop has no exit condition of its own; each pass either continues to the next
            // order or breaks.
            for (long nextOrder = order + 1;;nextOrder++)
            {
                var nextStage = allStages.FirstOrDefault(x => x.GetNextTaskStageOrder() == nextOrder);
                if(nextStage is null)
                    break;
                var nextStageState = nextStage.GetNextTaskState();
                if (nextStageState == SystemStates.TASK_REVOKED_STATE_ID)
                    continue;
                
                if (nextStageState == SystemStates.NONE_STATE_ID)
                {
                    (_, nextStage) = await StartNextTaskAsync(nextStage);
                    break;
                }
                break;
            }
        }
        
        /// <summary>
        /// Starts obj, then recursively starts its children that have no state yet. It skips
        /// workflow stages other than the one with order 1, so later stages wait for
        /// StartNextStageAsync. If obj itself cannot be started, it returns false with the object
        /// unchanged; a child that fails to start is simply passed over. On success obj is re-read
        /// so the caller sees its new state.
        /// </summary>
        protected async Task<(bool result, INObject obj)> StartNextTaskAsync(INObject obj)
        {
            if (!await StartNextTaskCoreAsync(obj))
                return (false, obj);
            // Iterates the child list taken before the start and loads each child afresh from the
            // backend.
            foreach (var child in obj.Children)
            {
                var childObj = await _backend.GetObjectAsync(child.ObjectId);
                var state = childObj.GetNextTaskState();
                if (state != SystemStates.NONE_STATE_ID)
                    continue;
                
                if (IsStage(childObj) && !IsFirstStage(childObj))
                {
                    continue;
                }
                var startResult = await StartNextTaskAsync(childObj);
                if (!startResult.result)
                {
                    continue;
                }
                childObj = startResult.obj;
            }

            obj = await _backend.GetObjectAsync(obj.Id);
            return (true, obj);
        }
        
        public bool IsStage(INObject obj)
        {
            return _types.ById(obj.TypeId).IsWorkflowStageType();
        }

        private static bool IsFirstStage(INObject obj)
        {
            // A stage without an order attribute is never treated as the first stage.
            return obj.Attributes.TryGetValue("order", out var DV) && DV.IntValue == 1;
        }
        
        /// <summary>
        /// Sets the state attribute to the type's starting state and turns relative deadlines into
        /// an absolute deadlineDate, removing each relative attribute once it has been used. It
        /// returns false without editing when the type or its state attribute is missing or the
        /// starting state is the NONE state.
        /// </summary>
        private async Task<bool> StartNextTaskCoreAsync(INObject obj)
        {
            var (type, stateAttribute, manager) = (_types.ById(obj.TypeId), _types.ById(obj.TypeId).Attributes.FirstOrDefault(x => x.Name == "state"), new TransitionManager(_stateDataLoader));
            if (type is null || manager is null || stateAttribute is null)
                return false;
            var startingState = manager.GetStartingState(stateAttribute);
            if (startingState == SystemStates.NONE_STATE_ID)
                return false;
            var builder = _modifier.EditObject(obj)
                .SetAttribute(stateAttribute.Name, startingState);

            // relativeDeadlineDays stays on the object when its text does not parse into a
            // DeadlineSplit.
            if (obj.Attributes.TryGetValue("relativeDeadlineDays", out var deadlineValue))
            {
                var split = DeadlineSplit.Parse(deadlineValue.StrValue);
                if (split is not null)
                {
                    var deadline = DeadlineSplitCalculator.GetNewDeadlineFromNow(split);
                    builder.SetAttribute("deadlineDate", deadline);
                    builder.RemoveAttribute("relativeDeadlineDays");
                }
            }
            
            // A working-day deadline is applied only when the value holds an integer and a
            // working-days calculator service is registered; otherwise the attribute is left as it
            // is.
            if (obj.Attributes.TryGetValue("wdRelativeDeadline", out var wdRelativeDeadlineValue))
            {
                if (wdRelativeDeadlineValue.IntValue != null)
                {
                    var databaseCalendar = _automationServiceProvider.GetService<IAsyncWorkingDaysCalculator>();
                    if (databaseCalendar != null)
                    {
                        PersonalWorkingDaysCalculator? personalCalculator = null;
                        if (obj.Attributes.TryGetValue("executor", out var executorValue))
                        {
                            // A personal calendar is used only when exactly one executor is set;
                            // with none or several executors, only the database calendar applies.
                            if (executorValue?.ArrayIntValue?.Length == 1)
                            {
                                var orgUnit = _backend.GetOrganisationUnit(executorValue.ArrayIntValue[0]);
                                personalCalculator = new PersonalWorkingDaysCalculator(_backend.AsDatabaseBackend(), orgUnit, true);
                            }
                        }
                        var calculatorManager = new WorkingDaysCalculatorManager(databaseCalendar, personalCalculator);
                        // If the calculation throws, the error is logged, deadlineDate is set to
                        // DateTime.MaxValue, and wdRelativeDeadline is still removed.
                        DateTime? deadline = DateTime.MaxValue;
                        try
                        {
                            deadline = await calculatorManager.CountWorkingDateAsync(DateTime.Now, (long)wdRelativeDeadlineValue);
                        }
                        catch (Exception e)
                        {
                            _logger.Error(() => e.Message);
                        }
                        builder.SetAttribute("deadlineDate", deadline);
                        builder.RemoveAttribute("wdRelativeDeadline");
                    }
                    
                }
            }

            
            if (type.IsTaskType()) builder.SaveHistoryItem();
            return true;
        }
        
        /// <summary>
        /// Outcome of checking a child's state against what its parent should do.
        /// </summary>
        private enum CompleteState
        {
            Complete,
            Revoke,
            None
        }
    }
}
