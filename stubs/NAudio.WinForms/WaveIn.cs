// Stand-in for NAudio.Wave.WaveIn (NAudio.WinForms 2.2.1, the window-callback microphone
// recorder; not served by any registry). A device: it records nothing and raises no
// DataAvailable; stopping a started recording raises RecordingStopped.
using System;

namespace NAudio.Wave
{
    public class WaveIn : IWaveIn
    {
        private bool _recording;

        public WaveFormat WaveFormat { get; set; } = new WaveFormat(8000, 16, 1);

        public event EventHandler<WaveInEventArgs> DataAvailable;

        public event EventHandler<StoppedEventArgs> RecordingStopped;

        public void StartRecording()
        {
            if (_recording)
                throw new InvalidOperationException("Already recording");
            _recording = true;
        }

        public void StopRecording()
        {
            if (!_recording)
                return;
            _recording = false;
            RecordingStopped?.Invoke(this, new StoppedEventArgs());
        }

        public void Dispose()
        {
            _recording = false;
        }
    }
}
