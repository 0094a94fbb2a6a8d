/*
 * Event data that carries the object node view model for a double-click.
 */
namespace Welletec.Pilot.Client.Controls
{
    public class XpsDocDblClickEventArgs
    {
        public ObjectNodeViewModel XpsDocObj { get; set; }
    }
}
