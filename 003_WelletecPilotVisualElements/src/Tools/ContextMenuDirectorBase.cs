/*
 * Base for context menu directors that can be written directly in XAML, since ProvideValue returns
 * the instance itself. Building goes through the explicit interface Construct, which lets the
 * subclass add its items first and then adds a disabled placeholder item when the menu is still
 * empty.
 */
namespace Welletec.Pilot.VisualElements.Tools
{
    using System;
    using System.Windows;
    using System.Windows.Markup;
    using Properties;

    public abstract class ContextMenuDirectorBase : MarkupExtension, IContextMenuDirector
    {
        protected internal abstract void Construct(IContextMenuBuilder contextMenu, FrameworkElement target);

        /// <summary>
        /// Empty by default; subclasses override it to supply a name.
        /// </summary>
        public virtual string MenuName
        {
            get { return string.Empty; }
        }

        void IContextMenuDirector.Construct(ContextMenuBuilder contextMenu, FrameworkElement target)
        {
            Construct(contextMenu, target);

            if (contextMenu.IsEmpty())
            {
                contextMenu.AddItem("miNoItems").WithHeader(Resources.NoCommandsToDisplay).WithIsEnabled(false);
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
