/*
 * A media element that repeats its clip by seeking back near the start when playback ends. It
 * stops on system suspend and reopens its source on resume. The Loaded handler removes the handler
 * before adding it again, so repeated loads leave one subscription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Welletec.Pilot.Client.Controls
{
    public class InfiniteMediaControl : MediaElement
    {
        public InfiniteMediaControl()
        {
            MediaEnded += (sender, args) =>
            {
                // Seeks back to just after the start on each end, so the clip repeats.
                Position = TimeSpan.FromMilliseconds(1);
            };

            // Static event; unsubscribed while unloaded so the instance can be released.
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
            Loaded += (sender, args) =>
            {
                SystemEvents.PowerModeChanged -= OnPowerModeChanged;
                SystemEvents.PowerModeChanged += OnPowerModeChanged;
            };
            Unloaded += (sender, args) =>
            {
                SystemEvents.PowerModeChanged -= OnPowerModeChanged;
            };
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    // Play behavior is set before the source is reset so the reopened media starts
                    // playing.
                    LoadedBehavior = MediaState.Play;
                    ResetSource();
                    break;
                case PowerModes.Suspend:
                    // MediaElement allows Stop only in Manual mode, so the mode is switched first.
                    LoadedBehavior = MediaState.Manual;
                    Stop();
                    break;
            }
        }

        private void ResetSource()
        {
            // Clearing and restoring Source forces the element to reopen the same media.
            var oldSource = Source;
            Source = null;
            Source = oldSource;
        }
    }
}
