/*
 * Builds the context-menu entries for the selected annotations as AnnotationCommand records, which
 * a menu builder turns into items. GetCommands adds them in a fixed order: edit, the
 * actual-version commands, copy link, sharing settings, and then one entry for each available
 * state transition. Every command and every condition comes from the IAnnotationViewModel held in
 * ViewModel, and callers may replace it between calls. SaveAnnotation passes the annotation on to
 * the view model's annotation worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Annotations
{
    /// <summary>
    /// Plain data for one menu item. When WithSeparator is set, the menu builder puts a separator
    /// after this item.
    /// </summary>
    public class AnnotationCommand
    {
        public ICommand Command { get; set; }
        public string Name { get; set; }
        public string Header { get; set; }
        public object CommandParameter { get; set; }
        public bool WithSeparator { get; set; }
        public DrawingImage Icon { get; set; }
    }

    public class AnnotationCommandsHelper : VisualElements.Tools.PropertyChangedBase
    {
        public AnnotationCommandsHelper(IAnnotationViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public IAnnotationViewModel ViewModel { get; set; }

        /// <summary>
        /// Each read creates a new instance, so menus never share item objects.
        /// </summary>
        private AnnotationCommand EditCommand => new AnnotationCommand { Name = "miEditAnnotation", Command = ViewModel.EditAnnotationCommand };

        public List<AnnotationCommand> GetCommands(List<Guid> annotationIds)
        {
            var commands = new List<AnnotationCommand> { EditCommand };
            commands.AddRange(ActualizeCommands());

            // A link is copied only when exactly one annotation is selected.
            if (ViewModel.CopyLinkCommand != null && annotationIds.Count == 1)
            {
                commands.Add(CopyCommand);
            }

            IList<Common.States.StateTransitionCommandArg> transitions = null;
            bool needSeparator = true;
            // With one annotation selected, the transitions come from that annotation's state
            // info. With several selected, they come from the transitions computed across the view
            // model.
            if (annotationIds.Count == 1)
            {
                transitions = ViewModel.GetAnnotationStatesInfo(annotationIds.First())?.AvailableTransitions;
            }
            else
            {
                transitions = AnnotationsTabViewModel.GetAvailableTransitions(ViewModel).ToList();
            }

            // needSeparator also means "there are transitions". It puts a separator after sharing
            // settings and decides whether any transition items are added. With null or zero
            // transitions, neither the separator nor a transition item appears.
            if (transitions == null || transitions.Count == 0) needSeparator = false;

            if (ViewModel.ShowSharingSettingsCommand != null)
            {
                commands.Add(new AnnotationCommand
                {
                    Name = "miShowSharingSettings",
                    Command = ViewModel.ShowSharingSettingsCommand,
                    WithSeparator = needSeparator,
                });
            }

            if (needSeparator)
            {
                // Every transition item receives the same array of ids in its parameter.
                commands.AddRange(TransitionCommands(transitions, annotationIds.ToArray()));
            }

            return commands;
        }

        private AnnotationCommand CopyCommand => new AnnotationCommand { Name = "miCopy", Command = ViewModel.CopyLinkCommand };

        private IEnumerable<AnnotationCommand> ActualizeCommands()
        {
            if (ViewModel.CanShowInActual)
            {
                // CommandParameter holds the selection as it is when the menu is built.
                yield return new AnnotationCommand { Name = "miShowInActualVersionCommand", Header = Properties.Resources.ShowInActualVersion, Command = ViewModel.AnnotationCommands.ShowInActualVersionCommand, CommandParameter = ViewModel.SelectedAnnotations };
            }
            if (ViewModel.CanCopyToActual)
            {
                // This branch runs only when CanCopyToActual is true, so the separator always
                // follows this item when the item is present.
                yield return new AnnotationCommand { Name = "miCopyToActualVersionCommand", Header = Properties.Resources.CopyToActualVersion, Command = ViewModel.AnnotationCommands.CopyToActualVersionCommand, CommandParameter = ViewModel.SelectedAnnotations, WithSeparator = ViewModel.CanShowInActual || ViewModel.CanCopyToActual };
            }
        }

        private IEnumerable<AnnotationCommand> TransitionCommands(
            IEnumerable<Common.States.StateTransitionCommandArg> transitions, Guid[] annotationIds)
        {
            foreach (var transition in transitions)
            {
                // The name joins the attribute and the target state. For example, attribute
                // "Status" with target state "Done" gives "miStatus_Done". The parameter pairs the
                // selected ids with the chosen transition, so SetNewStateCommand receives both.
                yield return new AnnotationCommand
                {
                    Name = "mi" + transition.AttrName + "_" + transition.StateTo.Name,
                    Icon = Welletec.Pilot.Client.Tools.UserStateIconConverter.Convert(transition.StateTo, ViewModel.AnnotationProxy.GetMetadataVersion()) as DrawingImage,
                    Header = transition.TransitionTitle,
                    Command = ViewModel.AnnotationCommands.SetNewStateCommand,
                    CommandParameter = Tuple.Create(annotationIds, transition)
                };
            }
        }

        public void SaveAnnotation(AnnotationContainerWithAttributes annotation)
        {
            ViewModel.AnnotationHandler.AnnotationWorker.Save(annotation);
        }
    }
}
