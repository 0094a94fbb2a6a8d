/*
 * Wraps another mounter so that its Mount call runs on a background thread and does not block the
 * caller. Any exception from that call is passed to the exception listener instead of being
 * thrown. Unmount tells the inner mounter to unmount and then waits for the mount thread to
 * finish.
 */
using System;
using System.Threading;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.ProjectFiles
{
    class PfmMounterThread : IPfmMounter
    {
        private readonly IPfmMounter _mounter;
        private readonly IExceptionListener _exceptionListener;
        private Thread _thread;

        public PfmMounterThread(IPfmMounter mounter, IExceptionListener exceptionListener)
        {
            if (mounter == null)
                throw new ArgumentNullException("mounter");
            if (exceptionListener == null)
                throw new ArgumentNullException("exceptionListener");
            _mounter = mounter;
            _exceptionListener = exceptionListener;
        }

        public char? DriveLetter
        {
            // Stays null until the inner mounter has mapped a drive, which happens while the
            // background thread runs.
            get { return _mounter.DriveLetter; }
        }

        public void Mount(IVirtualDrive virtualDrive, ISettingsProvider settingsProvider)
        {
            _thread = new Thread(() =>
                {
                    try
                    {
                        _mounter.Mount(virtualDrive, settingsProvider);
                    }
                    catch (Exception e)
                    {
                        _exceptionListener.HandleError(e);
                    }
                })
                { IsBackground = true };
            _thread.Start();
        }

        public void Unmount()
        {
            _mounter.Unmount();
            if (_thread != null)
            {
                // Join waits until the inner Mount returns, so Unmount blocks until the mount
                // thread has finished.
                _thread.Join();
            }
        }
    }
}
