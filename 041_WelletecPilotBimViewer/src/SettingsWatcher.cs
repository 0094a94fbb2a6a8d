/*
 * Keeps the latest version of the global BIM settings object. Watch subscribes to it in the
 * repository and each update replaces Settings. Dispose ends the subscription and clears Settings.
 * Errors and completion are ignored, so the last value received stays in place.
 */
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.SDK;
using System;
using System.ComponentModel.Composition;

namespace Welletec.Pilot.BimViewer
{
	[Export(typeof(ISettingsWatcher))]
	class SettingsWatcher : ISettingsWatcher, IObserver<IDataObject>
	{
		private IDisposable _subscription;

		public IDataObject Settings { get; private set; }

		[ImportingConstructor]
		public SettingsWatcher()
		{
		}

		public void Watch(IObjectsRepository repository)
		{
			_subscription = repository
				.SubscribeObjects(new[] { BimGlobalSettings.SettingsObjectId })
				.Subscribe(this);
		}

		public void Dispose()
		{
			_subscription?.Dispose();
			Settings = null;
			_subscription = null;
		}


		public void OnNext(IDataObject value)
		{
			Settings = value;
		}

		public void OnError(Exception error)
		{
		}

		public void OnCompleted()
		{
		}
	}
}
