/*
 * Carries one update state to listeners, together with either a message or a progress value. The
 * exception overload turns the exception into display text. The progress overload chains to the
 * state-only constructor, so its Message is empty rather than null.
 */
using System;
using System.ServiceModel;
using Welletec.Pilot.UpdateManager.Properties;

namespace Welletec.Pilot.UpdateManager
{
    public class ClientUpdateStateEventArgs: EventArgs
    {
        public ClientUpdateState State { get; private set; }
        public string Message { get; private set; }
        public int Progress { get; private set; }

        public ClientUpdateStateEventArgs(ClientUpdateState state)
        {
            State = state;
            Message = string.Empty;
        }

        public ClientUpdateStateEventArgs(ClientUpdateState state, string message)
        {
            State = state;
            Message = message;
        }

        public ClientUpdateStateEventArgs(ClientUpdateState state, Exception exception)
        {
            State = state;
            // An unreachable endpoint gets a fixed resource message. Any other exception gets a
            // generic prefix followed by its own message.
            if (exception is EndpointNotFoundException)
            {
                Message = Resources.PilotUpdaterNotInstalledOrStopped;
                return;
            }
            Message = Resources.PilotUpdaterUnableToPerformUpdate + " " + exception.Message;
        }

        public ClientUpdateStateEventArgs(ClientUpdateState state, int progress)
            : this(state)
        {
            Progress = progress;
        }
    }
}
