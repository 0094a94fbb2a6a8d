/*
 * Starts a fade-in animation on an element when its attached view model signals it. Setting the
 * attached Model property records the element against the model in a ConditionalWeakTable and
 * subscribes a static handler to the model's OnFadeInAnimationStarted event. When the event fires,
 * the handler looks the element up and begins the animation from AnimationsHolder on it. Replacing
 * or clearing Model unsubscribes the old model and drops its entry.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class FadeInAnimationBehavior
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached("Model", typeof(IFadeInAnimationSupport), typeof(FadeInAnimationBehavior), new PropertyMetadata(null, OnModelChanged));
        /// <summary>
        /// Keys are held weakly, so an entry, and the element it keeps alive, goes away once the
        /// model is collected. Each model maps to at most one element, the latest one attached.
        /// </summary>
        private static ConditionalWeakTable<IFadeInAnimationSupport, FrameworkElement> Containers = new ConditionalWeakTable<IFadeInAnimationSupport, FrameworkElement>();

        public static void SetModel(DependencyObject element, IFadeInAnimationSupport value)
        {
            element.SetValue(ModelProperty, value);
        }

        public static IFadeInAnimationSupport GetModel(DependencyObject element)
        {
            return (IFadeInAnimationSupport)element.GetValue(ModelProperty);
        }

        private static void OnModelChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var oldVM = e.OldValue as IFadeInAnimationSupport;
            if (oldVM != null)
            {
                // The old model stops starting animations and its table entry is dropped.
                oldVM.OnFadeInAnimationStarted -= OnFadeInAnimationStarted;
                Containers.Remove(oldVM);
            }

            var container = sender as FrameworkElement;
            var vm = e.NewValue as IFadeInAnimationSupport;
            if (container == null || vm == null)
            {
                return;
            }

            // ConditionalWeakTable.Add throws if this model already has an entry, for example when
            // it is attached to a second element, so any existing entry is dropped first.
            Containers.Remove(vm);
            Containers.Add(vm, container);

            vm.OnFadeInAnimationStarted += OnFadeInAnimationStarted;
        }

        private static void OnFadeInAnimationStarted(object sender, EventArgs eventArgs)
        {
            // The event's sender must be the model itself, since it is both cast and used as the
            // lookup key.
            var model = (IFadeInAnimationSupport)sender;
            FrameworkElement container;
            if (Containers.TryGetValue(model, out container))
            {
                AnimationsHolder.GetFadeInAnimation(container).Begin(container);
            }
        }
    }
}
