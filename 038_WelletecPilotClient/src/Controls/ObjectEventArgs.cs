/*
 * Event data pairing an IObject with a NodePoint. Both are set once in the constructor and are
 * read-only outside.
 */
using System;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender;

namespace Welletec.Pilot.Client.Controls
{
    public class ObjectEventArgs : EventArgs
    {
        public IObject Object { get; private set; }

        public NodePoint Point { get; private set; }

        public ObjectEventArgs(IObject obj, NodePoint point)
        {
            Object = obj;
            Point = point;
        }        
    }
}
