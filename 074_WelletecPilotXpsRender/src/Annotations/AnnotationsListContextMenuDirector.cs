/*
 * Supplies the annotations list context menu. As a value converter, it takes the bound
 * IAnnotationViewModel, stores it in an AnnotationCommandsHelper and returns itself. When the menu
 * is built, Construct turns the helper's commands into items, then appends a delete item and the
 * view model's own extensions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public class AnnotationsListContextMenuDirector : ContextMenuDirectorBase, IValueConverter
    {
        public AnnotationCommandsHelper CommandHelper { get; set; }

        public override string MenuName => "AUIDAnnotationsListContextMenu";

        /// <summary>
        /// One helper is kept and only its view model is replaced, so the director returned to the
        /// binding always serves the latest bound view model.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var vm = value as IAnnotationViewModel;
            if (CommandHelper == null)
            {
                CommandHelper = new AnnotationCommandsHelper(vm);
            }
            else
            {
                CommandHelper.ViewModel = vm;
            }

            return this;
        }

        /// <summary>
        /// Only one-way conversion is supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        protected internal override void Construct(IContextMenuBuilder contextMenu, FrameworkElement target)
        {
            // With no helper or an empty selection, this method adds nothing to the menu.
            if (CommandHelper == null || !CommandHelper.ViewModel.SelectedAnnotations.Any()) return;

            var ids = CommandHelper.ViewModel.SelectedAnnotations.Select(x => x.Id).ToList();
            foreach (var command in CommandHelper.GetCommands(ids))
            {
                contextMenu.AddItem(command.Name)
                    .WithCommand(command.Command)
                    .WithHeader(command.Header)
                    .WithCommandParameter(command.CommandParameter)
                    .WithIcon(command.Icon);
                // The separator goes right after the item that carries the flag.
                if (command.WithSeparator)
                {
                    contextMenu.AddSeparator();
                }
            }
            // Delete is offered only when the view model is an XPS viewer proxy.
            if (CommandHelper.ViewModel.IsXpsViewerProxy)
            {
                AddDeleteMenuItem(contextMenu, CommandHelper.ViewModel);
            }
            // This call runs last, so the extension items appear after all built-in items.
            CommandHelper.ViewModel.ExtendAnnotationsListContextMenu(contextMenu, ids);
        }

        /// <summary>
        /// This method is public and static so other menus can add the same delete entry. It starts
        /// with its own separator and deletes the whole current selection.
        /// </summary>
        public static void AddDeleteMenuItem(IContextMenuBuilder contextMenu, IAnnotationViewModel vm)
        {
            contextMenu.AddSeparator();
            contextMenu.AddItem("miDeleteAnnotationCommand")
                .WithHeader(VisualElements.Properties.Resources.DeleteString)
                .WithIcon(Icons.Instance.DeleteIcon)
                .WithCommand(vm.AnnotationCommands.DeleteAnnotationCommand)
                .WithCommandParameter(vm.SelectedAnnotations);
        }
        public void SaveAnnotation(AnnotationContainerWithAttributes annotation)
        {
            CommandHelper.SaveAnnotation(annotation);
        }
    }
}
