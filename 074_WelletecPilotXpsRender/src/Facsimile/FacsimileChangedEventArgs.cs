using System;

namespace Welletec.Pilot.XpsRender.Facsimile
{
    public class FacsimileChangedEventArgs : EventArgs
    {
        public Welletec.Pilot.XpsRender.Facsimile.Facsimile Facsimile { get; private set; }

        public FacsimileChangedEventArgs(Welletec.Pilot.XpsRender.Facsimile.Facsimile facsimile)
        {
            Facsimile = facsimile;
        }
    }
}
