/*
 * Contract for writing one log entry as a start time plus raw byte arguments.
 */
using System;

namespace Welletec.Pilot.Server.ExtendedLog;

internal interface ILogWriter
{
    void Write(DateTime start, byte[] args); 
}
