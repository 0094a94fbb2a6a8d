/*
 * Carries one updater state, its error text and a progress value to event handlers. Each property
 * is set once, in a constructor. The state-only and progress constructors leave ErrorMessage
 * empty, and Progress stays 0 unless the progress constructor is used.
 */
using System;
using Welletec.Pilot.MyAdmin.Properties;

namespace Welletec.Pilot.MyAdmin.PilotUpdate
{
    public class PilotUpdaterStateEventArgs : EventArgs
    {
        public PilotUpdaterStateEventArgs(PilotUpdateState state)
        {
            State = state;
            ErrorMessage = string.Empty;
        }

        public PilotUpdaterStateEventArgs(PilotUpdateState state, string error)
        {
            State = state;
            ErrorMessage = error;
        }

        public PilotUpdaterStateEventArgs(PilotUpdateState state, Exception exception)
        {
            State = state;
            // An exception whose message is exactly the text "1058" is reported with the localized
            // Resources.PilotUpdaterNotInstalledOrStopped text instead. Any other message passes
            // through unchanged.
            if (exception.Message.Equals("1058"))
            {
                ErrorMessage = Resources.PilotUpdaterNotInstalledOrStopped;
            }
            else
            {
                ErrorMessage = exception.Message;   
            }  
        }

        public PilotUpdaterStateEventArgs(PilotUpdateState state, int progress)
            : this(state)
        {
            Progress = progress;
        }

        public PilotUpdateState State { get; private set; }

        public string ErrorMessage { get; private set; }

        public int Progress { get; private set; }
    }
}
