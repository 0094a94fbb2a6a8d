/*
 * Event arguments that carry an exception to handlers in a public field.
 */
using System;

namespace Welletec.Pilot.Client.ProjectImport
{
    public class ExceptionEventArgs: EventArgs
    {
        public Exception Exception;
    }
}
