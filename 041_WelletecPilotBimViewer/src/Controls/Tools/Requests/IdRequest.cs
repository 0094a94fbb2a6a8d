/*
 * A request that carries a Guid value; identity comes from the base class.
 */
using System;

namespace Welletec.Pilot.BimViewer.Controls.Tools.Requests
{
    public class IdRequest : RequestBase<Guid>
    {
        public IdRequest(Guid value) : base(value)
        {
        }
    }
}
