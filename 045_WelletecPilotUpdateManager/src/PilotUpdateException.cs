/*
 * Exception type the download raises for missing packages and interrupted transfers, with an
 * optional inner exception.
 */
using System;

namespace Welletec.Pilot.UpdateManager
{
    public class PilotUpdateException: Exception
    {
        public PilotUpdateException(string errorMessage)
            : base(errorMessage)
        {
        }

        public PilotUpdateException(string errorMessage, Exception e)
            : base(errorMessage, e)
        {
        }
    }
}
