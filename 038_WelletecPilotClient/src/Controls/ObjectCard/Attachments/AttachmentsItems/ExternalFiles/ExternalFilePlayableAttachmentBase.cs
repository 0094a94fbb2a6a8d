/*
 * Shared playback logic for audio and video attachments, driven by commands bound to a
 * MediaElement. The first Play command attaches handlers to the element. If the media is not yet
 * loaded, it writes the main file's stream to a temp file and publishes the path via TempPath;
 * MediaOpened then marks it loaded and starts playback through Play(). While playing, a timer
 * refreshes the position text and percentage and remembers the last position, which is used to
 * restore playback after a system resume or a source reset. Speed is kept as a percentage and
 * applied to SpeedRatio.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Win32;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems.ExternalFiles
{
    internal abstract class ExternalFilePlayableAttachmentBase : ExternalFileAttachmentBase
    {
        /// <summary>
        /// Timer interval in milliseconds: progress is refreshed four times a second while playing.
        /// </summary>
        private const double QUANTUM = 250d;
        protected string _path;
        private readonly DelegateCommand<MediaElement> _playCommand;
        private readonly DelegateCommand _pauseCommand;
        private readonly DelegateCommand<object> _changeProgressCommand;
        private readonly DelegateCommand<object> _setPlaybackSpeedCommand;
        private readonly DispatcherTimer _timer;
        private MediaElement _mediaElement;
        /// <summary>
        /// Last position seen by UpdateProgress while the media had a known duration.
        /// RestorePosition seeks back to it after a resume or a source reset.
        /// </summary>
        private TimeSpan? _lastPosition;
        private bool _isLoaded;
        private bool _isPlaying;
        private int _progressPercent;
        private string _progressString;
        private string _duration;
        /// <summary>
        /// Speed as a percentage: 100 is normal speed, and UpdateSpeedRatio turns, for example, 150
        /// into a SpeedRatio of 1.5.
        /// </summary>
        private int _playbackSpeed = 100;

        protected ExternalFilePlayableAttachmentBase(IObject item, IAttachmentsManager attachmentsManager, IProjectionsRepository repository, IDialogService dialogService, IFileLoadOperationFactory loader) : base(item, attachmentsManager, repository, dialogService, loader)
        {
            _playCommand = new DelegateCommand<MediaElement>(e => Play(e));
            _pauseCommand = new DelegateCommand(Pause);
            _changeProgressCommand = new DelegateCommand<object>(o => OnProgressBarClick(o));
            _setPlaybackSpeedCommand = new DelegateCommand<object>(s => SetPlaybackSpeed(s));
            // Duration text comes from the duration attribute before any media is opened; for
            // example, 65000 ms shows as 00:01:05.
            Duration = GetFormattedTimeSpan(TotalDuration);

            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(QUANTUM)
            };

            _timer.Tick += (s, e) => UpdateProgress();

            // The handler receives the instance as its argument instead of capturing this. It
            // ignores events until a MediaElement has been attached.
            WeakEvents.SubscribePowerModeChanged(this, (o, e) => o.OnPowerModeChanged(o, e));
        }

        public ICommand PlayCommand
        {
            get { return _playCommand; }
        }
        public ICommand PauseCommand
        {
            get { return _pauseCommand; }
        }
        public ICommand ChangeProgressCommand
        {
            get { return _changeProgressCommand; }
        }
        public ICommand SetPlaybackSpeedCommand
        { 
            get { return _setPlaybackSpeedCommand; }
        }
        public string TempPath
        {
            get { return _path; }
            set
            {
                 _path = value;
                 NotifyOfPropertyChange("TempPath");
            }
        }

        public bool IsLoaded
        {
            get { return _isLoaded; }
            set
            {
                _isLoaded = value;
                NotifyOfPropertyChange("IsLoaded");
            }
        }

        public bool IsPlaying
        {
            get { return _isPlaying; }
            set
            {
                _isPlaying = value;
                NotifyOfPropertyChange("IsPlaying");
            }
        }

        public int ProgressPercent
        {
            get { return _progressPercent; }
            set
            {
                _progressPercent = value;
                NotifyOfPropertyChange("ProgressPercent");
            }
        }

        public string ProgressString
        {
            get { return _progressString; }
            set
            {
                _progressString = value;
                NotifyOfPropertyChange("ProgressString");
            }
        }

        public string Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                NotifyOfPropertyChange("Duration");
            }
        }

        public int PlaybackSpeed
        {
            get { return _playbackSpeed;}
            set
            {
                _playbackSpeed = value;
                NotifyOfPropertyChange("PlaybackSpeed");
            }
        }

        /// <summary>
        /// Set when the media reaches its end, so the next StartPlayback rewinds to zero before
        /// playing.
        /// </summary>
        private bool IsEnded { get; set; }

        protected string WriteDataStreamToTempFile(Stream stream)
        {
            // GetTempFileName creates a unique .tmp file, and its extension is swapped for the
            // text after the last dot of FileName. For example, clip.mp4 gives a path ending in
            // .mp4, while a name without a dot uses the whole name as the extension.
            var path = Path.GetTempFileName().Replace(".tmp", "." + FileName.Split('.').Last());
            using (var destination = System.IO.File.Create(path))
            {
                // Rewinds first because the cached stream from LoadData may already have been
                // read.
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(destination);
            }

            return path;
        }

        private void OnProgressBarClick(object sender)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement == null)
            {
                return;
            }

            var mousePosition = Mouse.GetPosition(frameworkElement);
            var width = frameworkElement.ActualWidth;
            // Click position as a percentage of the bar width; for example, a click at x=75 on a
            // 300-pixel bar gives 25.
            var position = mousePosition.X * 100 / width;
            SetPosition(position);
        }

        private void SetPosition(double position)
        {
            // Reads NaturalDuration.TimeSpan, so this expects an attached element whose media is
            // open with a known duration. For example, 25 percent of 200000 ms seeks to 50000 ms.
            var totalMilliseconds = _mediaElement.NaturalDuration.TimeSpan.TotalMilliseconds;
            var milliseconds = position / 100 * totalMilliseconds;
            _mediaElement.Position = TimeSpan.FromMilliseconds(milliseconds);

            UpdateProgress();
        }
        
        private void SetPlaybackSpeed(object speed)
        {
            if (speed == null)
            {
                return;
            }
            // The speed is stored even without an element, so StartPlayback can apply it later.
            PlaybackSpeed = Convert.ToInt32(speed);
            if (_mediaElement == null)
            {
                return;
            }

            UpdateSpeedRatio();
        }

        private void Play(MediaElement mediaElement)
        {
            // Ignored while a thumbnail or the media file is still loading.
            if (IsLoading)
            {
                return; 
            }
            // Handlers are attached only when a different element arrives, so repeated Play
            // commands on the same element do not subscribe twice.
            if (_mediaElement != mediaElement)
            {
                _mediaElement = mediaElement;
                _mediaElement.MediaOpened += MediaElementOnMediaOpened;
                _mediaElement.MediaFailed += MediaElementOnMediaFailed;
                _mediaElement.MediaEnded += MediaElementOnMediaEnded;
            }
            
            if (!IsLoaded)
            {
                // Playback is not started here; it starts from MediaElementOnMediaOpened once the
                // temp file has opened.
                Load();
                return;
            }
            Play();
        }

        private void Play()
        {
            if (_mediaElement.NaturalDuration.HasTimeSpan)
            {
                StartPlayback();
                return;
            }

            if (IsLoaded)
            {
                // Loaded earlier but now without a known duration: the source is reset so the
                // element opens the media again, then the last position is restored before
                // playing.
                ResetSource();
                RestorePosition();
                StartPlayback();
            }
            else
            {
                _dialogService.ShowInfo(Resources.PlaybackErrorTitle, Resources.PlaybackErrorMessage);
            }
        }

        private void StartPlayback()
        {
            _timer.Start();
            if (IsEnded)
            {
                SetPosition(0d);
                IsEnded = false;
            }
            // Re-applies the stored speed on each start, since it may have been changed while no
            // element was attached.
            UpdateSpeedRatio();
            _mediaElement.Play();
            IsPlaying = true;
        }

        private void ResetSource()
        {
            if (_mediaElement == null)
            {
                return;
            }
            var mediaElementSource = _mediaElement.Source;
            _mediaElement.Source = null;
            _mediaElement.Source = mediaElementSource;
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (_mediaElement == null)
            {
                return;
            }

            if (e.Mode == PowerModes.Suspend)
            {
                // Suspend pauses and stops the element. Resume only seeks back to the last
                // position and does not restart playback.
                OnSuspend();
            }
            else if (e.Mode == PowerModes.Resume)
            {
                RestorePosition();
            }
        }

        private void OnSuspend()
        {
            Pause();
            _mediaElement.Stop();
        }

        private void RestorePosition()
        {
            if (!_lastPosition.HasValue)
            {
                return;
            }
            _mediaElement.Position = _lastPosition.Value;
            UpdateProgress();
        }

        private void UpdateProgress()
        {
            if (_mediaElement.Source != null)
            {
                if (_mediaElement.NaturalDuration.HasTimeSpan)
                {
                    _lastPosition = _mediaElement.Position;
                    ProgressString = $"{GetFormattedTimeSpan(_mediaElement.Position)}/{GetFormattedTimeSpan(_mediaElement.NaturalDuration.TimeSpan)}";
                    // Ticks are multiplied before dividing, in long arithmetic. For example, 30 s
                    // of 120 s gives 100*300000000/1200000000 = 25.
                    ProgressPercent = (int)(100 * _mediaElement.Position.Ticks / _mediaElement.NaturalDuration.TimeSpan.Ticks);
                }
            }
            else
            {
                ProgressString = null;
            }
        }
        
        private void UpdateSpeedRatio()
        {
            if (_mediaElement == null)
            {
                return;
            }
            
            _mediaElement.SpeedRatio = PlaybackSpeed / 100.0;
        }

        private void Pause()
        {
            IsPlaying = false;
            // Stopping the timer halts progress updates and position tracking while paused.
            _timer.Stop();
            _mediaElement.Pause();
        }
        private void Load()
        {
            // IsLoading blocks further Play commands until MediaOpened or MediaFailed clears it.
            IsLoading = true;
            LoadData(s =>
            {
                var tempFileName = WriteDataStreamToTempFile(s);
                _dialogService.OnUiThreadAsync(() =>
                {
                    TempPath = tempFileName;
                    // Runs on the UI thread. Calling Play after TempPath is published lets the
                    // element open the new file, which raises MediaOpened.
                    _mediaElement.Play();
                });
            });
        }

        private void MediaElementOnMediaOpened(object sender, RoutedEventArgs routedEventArgs)
        {
            // Guard so that reopening after ResetSource, which raises MediaOpened again, does not
            // rerun the first-load sequence.
            if (IsLoaded)
            {
                return;
            }

            // Paused right away so playback begins through Play(), which applies the speed, starts
            // the timer and sets IsPlaying.
            _mediaElement.Pause();
            IsLoading = false;
            IsLoaded = true;
            Play();
        }

        private void MediaElementOnMediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Clears IsLoading so the user can try again. IsLoaded stays false, so the next Play
            // command repeats the load.
            IsLoading = false;
            _dialogService.ShowInfo(Resources.MediaOpeningFailedTitle, Resources.MediaOpeningFailedMessage);
        }

        private void MediaElementOnMediaEnded(object sender, RoutedEventArgs e)
        {
            IsEnded = true;
            // Progress is refreshed before pausing so the display shows the final position.
            UpdateProgress();
            Pause();
        }
        
        private static string GetFormattedTimeSpan(TimeSpan timeSpan)
        {
            // Shows the hours, minutes and seconds of the span, for example 00:01:05; whole days
            // are not included.
            return string.Format("{0:hh\\:mm\\:ss}", timeSpan);
        }
    }
}
