/*
 * PipeServer writes its errors and progress messages through this logging contract.
 */
using System;

namespace Welletec.Pilot.Pipes
{
    public interface ILogger
    {
        void Error(Exception ex);
        void InfoFormat(string format, params object[] args);
    }
}
