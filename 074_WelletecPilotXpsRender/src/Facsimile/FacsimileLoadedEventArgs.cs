/*
 * Reports the result of loading facsimiles: either the loaded list or the exception that stopped
 * the load. Each is set by its own constructor, so the other property stays null.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.Facsimile
{
    public class FacsimileLoadedEventArgs : EventArgs
    {
        public IList<Welletec.Pilot.XpsRender.Facsimile.Facsimile> Facsimiles { get; private set; }
        public Exception Exception { get; private set; }

        public FacsimileLoadedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public FacsimileLoadedEventArgs(IList<Welletec.Pilot.XpsRender.Facsimile.Facsimile> facsimiles)
        {
            Facsimiles = facsimiles;
        }
    }
}
