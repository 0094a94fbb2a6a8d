/*
 * Exposes one personal setting key as a stream of key and string value pairs. Each Subscribe call
 * registers a private Unsubscriber with the settings provider for that key, reads the current
 * value and posts it to the WPF application dispatcher. The observer therefore first gets the
 * present value and then one pair per change delivered to Notify. Disposing a handle sends
 * OnCompleted to its observer and then unsubscribes it from the provider.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    [Serializable]
    public class ObservablePersonalSettings : NotifyingDisposable, IObservable<KeyValuePair<string, string>>
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly string _key;
        private readonly DisposableObjects _subscribers = new DisposableObjects();

        public ObservablePersonalSettings(ISettingsProvider settingsProvider, string key)
        {
            _settingsProvider = settingsProvider;
            _key = key;
        }

        public IDisposable Subscribe(IObserver<KeyValuePair<string, string>> observer)
        {
            return _subscribers.Add(new Unsubscriber(observer, _settingsProvider, _key));
        }

        public override void Dispose()
        {
            base.Dispose();
            _subscribers.Dispose();
        }

        private class Unsubscriber : NotifyingDisposable, ISettingsListener
        {
            private readonly string _key;
            private readonly IObserver<KeyValuePair<string, string>> _observer;
            private readonly ISettingsProvider _settingsProvider;

            public Unsubscriber(IObserver<KeyValuePair<string, string>> observer, ISettingsProvider settingsProvider, string key)
            {
                _observer = observer;
                _settingsProvider = settingsProvider;
                _key = key;
                // Subscribing before reading the current value means a change made in between
                // still reaches Notify.
                _settingsProvider.Subscribe(key, this);
                var value = _settingsProvider.GetSettingValue(key);
                Application.Current.Dispatcher.BeginInvoke((Action)(() => Notify(key, value)));
            }

            public void Notify(string key, ISettingValue value)
            {
                // FirstNotNull reduces the setting value to the single string placed in the pair.
                _observer.OnNext(new KeyValuePair<string, string>(key, value.FirstNotNull()));
            }

            public override void Dispose()
            {
                base.Dispose();
                _observer.OnCompleted();
                _settingsProvider.Unsubscribe(_key, this);
            }
        }
    }
}
