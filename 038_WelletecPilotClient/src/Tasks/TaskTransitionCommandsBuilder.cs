/*
 * Works out which task state transitions the current person may apply to every selected task and
 * adds one command item for each to a context menu or a toolbar. The two public overloads wrap
 * their builder in a private adapter so that a single routine fills both kinds of UI. The static
 * GetValidTransitions asks the workflow state machine for the allowed next states of one task and
 * maps them to transition kinds. The private routine intersects these sets across the selection.
 * Each item is bound to the view model's SetStateCommand, with the target State as its parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core.WorkFlow.StateMachine;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks
{
    internal class TaskTransitionCommandsBuilder
    {
        public void AddTransitionItems(IContextMenuBuilder builder, TasksListBase.ITasksListViewModel vm, bool addSeparator)
        {
            AddTransitionItems(new ContextMenuBuilderAdapter(builder), vm, addSeparator);
        }

        public void AddTransitionItems(IToolbarBuilder builder, TasksListBase.ITasksListViewModel vm, bool addSeparator)
        {
            AddTransitionItems(new ToolbarBuilderAdapter(builder), vm, addSeparator);
        }

        /// <summary>
        /// Only transitions valid for every selected node survive. For example, node A allows
        /// {Complete, Revoke} and node B allows {Revoke}, so only Revoke is added. The order
        /// follows the first node's set, because Intersect keeps the order of its first sequence.
        /// </summary>
        private void AddTransitionItems(IBuilderAdapter builder, TasksListBase.ITasksListViewModel vm, bool addSeparator)
        {
            // A null value means no node was visited, which tells an empty selection apart from an
            // empty intersection.
            List<TaskStateTransitionKind> validTransitions = null;
            foreach (var selectedTaskNode in vm.SelectedNodes)
            {
                var nodeValidTransitions = GetValidTransitions(selectedTaskNode, vm).ToList();
                validTransitions = validTransitions == null ? nodeValidTransitions : validTransitions.Intersect(nodeValidTransitions).ToList();
            }

            // With no selection or no common transition, nothing is added, not even the separator,
            // so the caller never gets a dangling separator.
            if (validTransitions == null || !validTransitions.Any())
            {
                return;
            }
            if (addSeparator)
            {
                builder.AddSeparator();
            }
            foreach (var validTransition in validTransitions)
            {
                AddTransitionItem(validTransition, builder, vm);
            }

            // The extra revoke-all item is offered only for a single selected node that may be
            // revoked; GetValidTransitions is queried again for it. It passes no header, icon or
            // parameter, so the context menu adapter skips the header and icon.
            if (vm.SelectedNodes.Count == 1 && GetValidTransitions(vm.SelectedNodes[0], vm).Contains(TaskStateTransitionKind.Revoke))
            {
                builder.AddItem("miRevokeAll", null, null, vm.RevokeAllCommand, null);
            }
        }

        /// <summary>
        /// Maps a transition kind to its caption, icon and the State that SetStateCommand receives.
        /// ToValidation shows the Complete caption but uses the validation icon and the
        /// OnValidation state. Any kind not listed throws NotSupportedException.
        /// </summary>
        private void AddTransitionItem(TaskStateTransitionKind transition, IBuilderAdapter builder, TasksListBase.ITasksListViewModel vm)
        {
            string header;
            System.Windows.Media.ImageSource icon;
            State state;
            switch (transition)
            {
                case TaskStateTransitionKind.ReassignRevoked:
                    header = LocalizationResources.CommandReassignRevokedTaskCaption;
                    icon = Icons.Instance.AssignedIcon;
                    state = State.Assigned;
                    break;

                case TaskStateTransitionKind.ReassignValidating:
                    header = LocalizationResources.CommandReassignValidatingTaskCaption;
                    icon = Icons.Instance.AssignedIcon;
                    state = State.Assigned;
                    break;

                case TaskStateTransitionKind.Complete:
                    header = LocalizationResources.CommandCompleteTaskCaption;
                    icon = Icons.Instance.CompletedIcon;
                    state = State.Completed;
                    break;

                case TaskStateTransitionKind.CompleteValidating:
                    header = LocalizationResources.CommandApprovedTaskCaption;
                    icon = Icons.Instance.CompletedIcon;
                    state = State.Completed;
                    break;

                case TaskStateTransitionKind.ToInProgress:
                    header = LocalizationResources.CommandInProcessTaskCaption;
                    icon = Icons.Instance.InProgressIcon;
                    state = State.InProgress;
                    break;

                case TaskStateTransitionKind.ToValidation:
                    header = LocalizationResources.CommandCompleteTaskCaption;
                    icon = Icons.Instance.OnValidationIcon;
                    state = State.OnValidation;
                    break;

                case TaskStateTransitionKind.Revoke:
                    header = LocalizationResources.CommandToRevokeTaskCaption;
                    icon = Icons.Instance.RevokedIcon;
                    state = State.Revoked;
                    break;

                default:
                    throw new NotSupportedException("Unknown transition");
            }
            // The item name is "mi" plus the enum name, such as "miComplete"; the toolbar adapter
            // adds its own "tbi" prefix to this name.
            builder.AddItem("mi" + transition.ToString(), header, icon, vm.SetStateCommand, state);
        }

        /// <summary>
        /// Returns an empty set for removed tasks. Otherwise it maps each valid next state for the
        /// current person to a transition kind, and the HashSet drops duplicates. Next states with
        /// no case here are ignored.
        /// </summary>
        public static IEnumerable<TaskStateTransitionKind> GetValidTransitions(ITaskNodeViewModel node, TasksListBase.ITasksListViewModel vm)
        {
            HashSet<TaskStateTransitionKind> validTransitions = new HashSet<TaskStateTransitionKind>();
            var task = node.StorageItem.ToTask();
            if (task.State == State.Removed)
            {
                return new TaskStateTransitionKind[0];
            }
            // The verifier factory and repository are created for each call, so the result
            // reflects the repository's current data.
            var transition = new TaskStateTransition(new StateVerifierFactoryImpl(), vm.Repository);
            var person = vm.Repository.CurrentPerson();
            var nextStates = transition.GetValidNextStates(node.StorageItem.ToTask(), person);
            foreach (var nextState in nextStates)
            {
                switch (nextState)
                {
                    case State.Assigned:
                        // The kind depends on the current state. A task OnValidation that may go
                        // to Assigned gets ReassignValidating, and any other task gets
                        // ReassignRevoked.
                        validTransitions.Add(task.State == State.OnValidation
                            ? TaskStateTransitionKind.ReassignValidating
                            : TaskStateTransitionKind.ReassignRevoked);
                        break;
                    case State.Completed:
                        // In the same way, completing a task that is OnValidation becomes
                        // CompleteValidating, which uses the approve caption, while other tasks
                        // get plain Complete.
                        validTransitions.Add(task.State == State.OnValidation
                            ? TaskStateTransitionKind.CompleteValidating
                            : TaskStateTransitionKind.Complete);
                        break;
                    case State.InProgress:
                        validTransitions.Add(TaskStateTransitionKind.ToInProgress);
                        break;
                    case State.OnValidation:
                        validTransitions.Add(TaskStateTransitionKind.ToValidation);
                        break;
                    case State.Revoked:
                        validTransitions.Add(TaskStateTransitionKind.Revoke);
                        break;
                }
            }
            return validTransitions;
        }

        /// <summary>
        /// Adapts a context menu builder. The header and icon are applied only when not null, so a
        /// null value leaves the menu item's own defaults in place.
        /// </summary>
        private class ContextMenuBuilderAdapter : IBuilderAdapter
        {
            private readonly IContextMenuBuilder _builder;

            public ContextMenuBuilderAdapter(IContextMenuBuilder builder)
            {
                _builder = builder;
            }

            public void AddItem(string name, string header, System.Windows.Media.ImageSource icon, System.Windows.Input.ICommand command, object commandParameter)
            {
                var itemBuilder = _builder.AddItem(name)
                    .WithCommand(command)
                    .WithCommandParameter(commandParameter);
                if (header != null)
                {
                    itemBuilder.WithHeader(header);
                }
                if (icon != null)
                {
                    itemBuilder.WithIcon(icon);
                }
            }

            public void AddSeparator()
            {
                _builder.AddSeparator();
            }
        }

        /// <summary>
        /// Adapts a toolbar builder. It prefixes the name with "tbi" and passes the header and icon
        /// through even when they are null.
        /// </summary>
        private class ToolbarBuilderAdapter : IBuilderAdapter
        {
            private readonly IToolbarBuilder _toolbarBuilder;

            public ToolbarBuilderAdapter(IToolbarBuilder toolbarBuilder)
            {
                _toolbarBuilder = toolbarBuilder;
            }

            public void AddItem(string name, string header, System.Windows.Media.ImageSource icon, System.Windows.Input.ICommand command, object commandParameter)
            {
                _toolbarBuilder.AddButtonItem("tbi" + name)
                    .WithHeader(header)
                    .WithIcon(icon)
                    .WithCommand(command)
                    .WithCommandParameter(commandParameter);
            }

            public void AddSeparator()
            {
                _toolbarBuilder.AddSeparator();
            }
        }

        /// <summary>
        /// Lets AddTransitionItems add items and separators without knowing whether it is filling a
        /// menu or a toolbar.
        /// </summary>
        private interface IBuilderAdapter
        {
            void AddItem(string name, string header, System.Windows.Media.ImageSource icon, 
                System.Windows.Input.ICommand command, object commandParameter);
            void AddSeparator();
        }
    }
}
