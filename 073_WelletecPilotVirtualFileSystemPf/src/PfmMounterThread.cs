/*
 * Runs the wrapped mounter's Mount on a background thread named "PFM mount thread", so the caller
 * returns at once. Any exception from the mount goes to the exception listener and does not end
 * the thread unobserved. Unmount is forwarded only while that thread is alive, and then joins it,
 * so it returns once the mount thread has finished. DriveLetter and Dispose pass straight through
 * to the wrapped mounter.
 */
using System;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    internal class PfmMounterThread : IPfmMounter
    {
        private readonly IPfmMounter _mounter;
        private readonly IExceptionListener _exceptionListener;
        private Thread _thread;

        public PfmMounterThread(IPfmMounter mounter, IExceptionListener exceptionListener)
        {
            _mounter = mounter ?? throw new ArgumentNullException(nameof(mounter));
            _exceptionListener = exceptionListener ?? throw new ArgumentNullException(nameof(exceptionListener));
        }

        public char? DriveLetter => _mounter.DriveLetter;

        public void Mount(IVirtualDrive virtualDrive, ISettingsProvider settingsProvider, string localCachePath)
        {
            _thread = new Thread(
                () =>
                {
                    try
                    {
                        _mounter.Mount(virtualDrive, settingsProvider, localCachePath);
                    }
                    catch(Exception e)
                    {
                        _exceptionListener.HandleError(e);
                    }
                })
                { IsBackground = true, Name = "PFM mount thread" };
            _thread.Start();
        }

        public void Unmount()
        {
            var thread = _thread;

            // Nothing to unmount if Mount was never called or the thread has already ended, for
            // example after every mount try failed.
            if (thread == null || !thread.IsAlive)
            {
                return;
            }

            _mounter.Unmount();
            thread.Join();
        }

        public void Dispose()
        {
            _mounter?.Dispose();
        }
    }
}
