using System;
using System.Windows;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// The point of a document page the user clicked in the XPS viewer, for its context menu.
    /// </summary>
    public class XpsRenderClickPointContext : MarshalByRefObject
    {
        public XpsRenderClickPointContext(Point clickPoint, int pageNumber)
        {
            ClickPoint = clickPoint;
            PageNumber = pageNumber;
        }

        public Point ClickPoint { get; }
        public int PageNumber { get; }
    }
}
