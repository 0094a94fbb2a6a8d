using System;

namespace Welletec.Pilot.BimViewer.Data
{
    public interface IExceptionListener
    {
        /// <summary>
        /// The bool result tells whether the error was handled.
        /// </summary>
        bool HandleError(Exception ex);
    }
}
