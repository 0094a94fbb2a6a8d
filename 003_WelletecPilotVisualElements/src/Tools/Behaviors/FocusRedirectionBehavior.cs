/*
 * Attached properties that move keyboard focus to another element. Setting FocusTarget on a
 * control makes its click focus that target: Button.Click for buttons, MouseLeftButtonUp for other
 * elements. HandleAlways decides whether mouse-up events already marked handled still count.
 * FocusCommand supplies a shared default command that focuses its parameter. HandleAlways is read
 * only when FocusTarget changes, so it must be set first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;


namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
	public class FocusRedirectionBehavior
	{
		/// <summary>
		/// Defaults to false, so a mouse-up that a child control has already marked handled does
		/// not move focus.
		/// </summary>
		public static readonly DependencyProperty HandleAlwaysProperty = DependencyProperty.RegisterAttached("HandleAlways", typeof (bool),
			typeof (FocusRedirectionBehavior), new PropertyMetadata(false));

		public static void SetHandleAlways(DependencyObject element, bool value)
		{
			element.SetValue(HandleAlwaysProperty, value);
		}

		public static bool GetHandleAlways(DependencyObject element)
		{
			return (bool)element.GetValue(HandleAlwaysProperty);
		}

		public static readonly DependencyProperty FocusTargetProperty = DependencyProperty.RegisterAttached("FocusTarget", typeof (FrameworkElement),
			typeof (FocusRedirectionBehavior), new PropertyMetadata(null, OnFocusTargetChanged));

		public static void SetFocusTarget(DependencyObject element, FrameworkElement value)
		{
			element.SetValue(FocusTargetProperty, value);
		}

		public static FrameworkElement GetFocusTarget(DependencyObject element)
		{
			return (FrameworkElement)element.GetValue(FocusTargetProperty);
		}

		/// <summary>
		/// Runs on each FocusTarget change; nothing is hooked if the new target is null or the
		/// owner is not a FrameworkElement.
		/// </summary>
		private static void OnFocusTargetChanged(DependencyObject sedner, DependencyPropertyChangedEventArgs e)
		{
			var target = e.NewValue as FrameworkElement;
			var listener = sedner as FrameworkElement;
			if (target == null || listener == null)
				return;
			var handledEventDefValue = listener.GetValue(HandleAlwaysProperty) as bool?;
			var handledEventValue = handledEventDefValue.HasValue && handledEventDefValue.Value;

			// Buttons are hooked through Click, so HandleAlways has no effect on them.
			var button = listener as Button;
			if (button != null)
			{
				button.Click += (s, a) => target.Focus();
				return;
			}
			listener.AddHandler(
				UIElement.MouseLeftButtonUpEvent,
				new MouseButtonEventHandler((s, a) => target.Focus()), handledEventValue);
		}

		/// <summary>
		/// One instance is the default value for every element; a parameter that is not a
		/// FrameworkElement, such as null, does nothing.
		/// </summary>
		private static readonly DelegateCommand<object> FocusCommand = new DelegateCommand<object>(t => (t as FrameworkElement)?.Focus());

		public static readonly DependencyProperty FocusCommandProperty = DependencyProperty.RegisterAttached("FocusCommand", typeof(ICommand),
		   typeof(FocusRedirectionBehavior), new PropertyMetadata(FocusCommand));

		public static void SetFocusCommand(DependencyObject element, ICommand value)
		{
			element.SetValue(FocusCommandProperty, value);
		}

		public static ICommand GetFocusCommand(DependencyObject element)
		{
			return (ICommand) element.GetValue(FocusCommandProperty);
		}
	}
}
