/*
 * Code-behind for the task explorer view that remembers its owning window's state. On load it
 * finds the owner window, restores saved settings, applies them to that window and then takes
 * focus. It saves state on unload and again when the dispatcher starts shutting down, so state is
 * kept even if Unloaded is not raised.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.TasksNext.TasksExplorer
{
	public partial class TasksExplorerView : ISupportSettingsSerialization
    {
		private Window _ownerWindow;

		public TasksExplorerView()
		{
			InitializeComponent();
			Loaded += ViewLoaded;

			Unloaded += (s, a) =>
			{
				SaveState();
			};

			// A weak subscription, so the shutdown handler does not keep the view alive.
			WeakEvents.SubscribeShutdownStarted(Dispatcher, this, o => o.SaveState());
		}

        [SerializableSetting]
		public WindowStateS SavedState { get; set; }

		private void ViewLoaded(object sender, RoutedEventArgs e)
		{
			_ownerWindow = LayoutHelper.FindParent<Window>(this);

			if (_ownerWindow != null)
			{
				SettingsSerializer.Current.Restore(this);
				WindowStateS.ApplyToWindow(_ownerWindow, SavedState);
			}

			// Deferred to Background priority so activation and focus run after pending load work;
			// moving focus down hands it to the first focusable element inside the view.
			Dispatcher.RunAsync(() =>
			{
				if (_ownerWindow != null)
				{
					_ownerWindow.Activate();
				}

				Focus();
				this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
			}, DispatcherPriority.Background);
		}

		private void SaveState()
		{
			// Without an owner window nothing was restored, so nothing is saved.
			if (_ownerWindow == null)
				return;

			SavedState = WindowStateS.GetWindowState(_ownerWindow);
			SettingsSerializer.Current.Save(this);
		}

		public string UniqueName
		{
			get { return "TasksExplorerView"; }
		}

		public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
		{}

		/// <summary>
		/// Returning false reports that no stored setting value was converted.
		/// </summary>
		public bool Convert(ref object value, int version)
		{
			return false;
		}
	}
}
