/*
 * Fills the right-click menu of one annotation sticker. The commands provider reaches the menu
 * through an attached property on the target element. Construct reads it and adds the provider's
 * commands for that single annotation, then a delete item, then any extra entries from the view
 * model. The same one-element id list goes to both the commands helper and the view model, so both
 * act on the same annotation.
 */
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Annotations.Sticker
{
    public class AnnotationStickerContextMenuDirector : ContextMenuDirectorBase
    {
        /// <summary>
        /// Attached so that a sticker element can carry its own provider for Construct to read; the
        /// default is null.
        /// </summary>
        public static readonly DependencyProperty CommandsProviderProperty =
            DependencyProperty.RegisterAttached("CommandsProvider", typeof(IAnnotationStickerCommandsProvider),
                typeof(AnnotationStickerContextMenuDirector), new PropertyMetadata(null));

        public static void SetCommandsProvider(DependencyObject element, IAnnotationStickerCommandsProvider value)
        {
            element.SetValue(CommandsProviderProperty, value);
        }

        public static IAnnotationStickerCommandsProvider GetCommandsProvider(DependencyObject element)
        {
            return (IAnnotationStickerCommandsProvider)element.GetValue(CommandsProviderProperty);
        }

        public override string MenuName => "annotationStickerContextMenu";

        /// <summary>
        /// The target must have CommandsProvider set, because the result of GetCommandsProvider is
        /// used without a null check.
        /// </summary>
        protected internal override void Construct(IContextMenuBuilder contextMenuBuilder, FrameworkElement target)
        {
            var commandsProvider = GetCommandsProvider(target);
            var contextAnnotationsIds = new List<System.Guid> { commandsProvider.AnnotationId };

            var commands = commandsProvider.CommandsHelper.GetCommands(contextAnnotationsIds);
            foreach (var command in commands)
            {
                contextMenuBuilder.AddItem(command.Name)
                    .WithCommand(command.Command)
                    .WithHeader(command.Header)
                    .WithCommandParameter(command.CommandParameter)
                    .WithIcon(command.Icon);
                // A separator goes right after its command, so it splits that command from the
                // next item.
                if (command.WithSeparator)
                    contextMenuBuilder.AddSeparator();
            }

            // The delete item is added only when the provider supplies a delete command, and it
            // always comes after the helper's commands.
            if (commandsProvider.DeleteAnnotationCommand != null)
            {
                contextMenuBuilder.AddItem("miDeleteAnnotationCommand")
                    .WithHeader(Welletec.Pilot.VisualElements.Properties.Resources.DeleteString)
                    .WithIcon(Icons.Instance.DeleteIcon)
                    .WithCommand(commandsProvider.DeleteAnnotationCommand);
            }

            // Runs last, so any view model additions appear below the built-in items.
            commandsProvider.CommandsHelper.ViewModel.ExtendAnnotationsListContextMenu(contextMenuBuilder, contextAnnotationsIds);
        }
    }
}
