using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Fills a toolbar button from the command it runs, as the toolbars are written:
    /// <c>new ToolbarButtonItem("name").WithCommand(command)</c>.
    /// </summary>
    public static class ToolbarItemExtensions
    {
        /// <summary>
        /// The button runs the command; a Prism command also gives the button the caption, icon and
        /// hint it has (those the button was given stay where the command has none). Returns the
        /// button itself.
        /// </summary>
        public static T WithCommand<T>(this T item, ICommand command) where T : ToolbarButtonItem
        {
            item.Command = command;
            if (command is DelegateCommandBase delegateCommand)
            {
                item.Header = delegateCommand.Caption ?? item.Header;
                item.Icon = delegateCommand.Icon as ImageSource ?? item.Icon;
                item.Hint = delegateCommand.Hint ?? item.Hint;
            }
            return item;
        }

        public static T WithHeader<T>(this T item, object header) where T : ToolbarButtonItem
        {
            item.Header = header;
            return item;
        }

        public static T WithIcon<T>(this T item, ImageSource icon) where T : ToolbarButtonItem
        {
            item.Icon = icon;
            return item;
        }

        public static T WithCommandParameter<T>(this T item, object commandParameter) where T : ToolbarButtonItem
        {
            item.CommandParameter = commandParameter;
            return item;
        }

        /// <summary>
        /// Whether the button shows its caption beside its icon. Returns the button itself.
        /// </summary>
        public static T WithShowCaption<T>(this T item, bool showCaption) where T : ToolbarButtonItem
        {
            item.ShowCaption = showCaption;
            return item;
        }
    }
}
