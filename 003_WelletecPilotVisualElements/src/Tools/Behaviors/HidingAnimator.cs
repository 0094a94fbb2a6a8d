/*
 * Lets a view model fade out its view. Attaching Model to an element gives that model a
 * HidingAnimator bound to the element. Hide then plays the fade-out storyboard on the element and
 * raises Hidden when it completes.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;


namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
	public class HidingAnimator : IHidingAnimator
	{
		public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached("Model", typeof(ISupportHidingAnimation),
			typeof(HidingAnimator), new PropertyMetadata(null, OnModelChanged));

		private readonly FrameworkElement _container;

		public static void SetModel(DependencyObject element, ISupportHidingAnimation value)
		{
			element.SetValue(ModelProperty, value);
		}

		public static ISupportHidingAnimation GetModel(DependencyObject element)
		{
			return (ISupportHidingAnimation)element.GetValue(ModelProperty);
		}

		static private void OnModelChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			// The previous model's animator is cleared first, so only the current model holds one
			// for this element.
			var oldModel = e.OldValue as ISupportHidingAnimation;
			if (oldModel != null)
				oldModel.HidingAnimator = null;
			var container = sender as FrameworkElement;
			var newModel = e.NewValue as ISupportHidingAnimation;

			// Setting Model to null only clears the old model's animator.
			if (container == null || newModel == null)
				return;

			var hidingAnimator = new HidingAnimator(container);
			newModel.HidingAnimator = hidingAnimator;
		}

		public HidingAnimator(FrameworkElement container)
		{
			_container = container;
		}

		public void Hide()
		{
			var fadeoutAnimation = AnimationsHolder.GetNotificationContentPresenterFadeoutAnimation(_container);
			// Hidden fires when the fade-out finishes, not when Hide returns.
			fadeoutAnimation.Completed += (s, a) =>
			{
				if (Hidden != null)
					Hidden(this, new EventArgs());
			};
			fadeoutAnimation.Begin(_container);
		}

		public event EventHandler Hidden;
	}
}
