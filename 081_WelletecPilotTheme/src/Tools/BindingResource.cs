/*
 * A Freezable that holds one bindable value, BindingTarget. DataResourceBindingExtension
 * subscribes to its Changed event and pushes each new BindingTarget to its own target.
 */
using System;
using System.Windows;

namespace Welletec.Pilot.Theme.Tools
{
    public class BindingResource : Freezable
    {
        public static readonly DependencyProperty BindingTargetProperty =
            DependencyProperty.Register(
                "BindingTarget",
                typeof(object),
                typeof(BindingResource),
                new UIPropertyMetadata(null));

        public object BindingTarget
        {
            get { return GetValue(BindingTargetProperty); }
            set { SetValue(BindingTargetProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            // Creates an instance of the runtime type, so clones of subclasses keep their type;
            // this needs a public parameterless constructor.
            return (Freezable)Activator.CreateInstance(GetType());
        }

        protected sealed override void CloneCore(Freezable sourceFreezable)
        {
            base.CloneCore(sourceFreezable);
        }
    }
}
