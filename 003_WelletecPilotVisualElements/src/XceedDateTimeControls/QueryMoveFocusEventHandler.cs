/*
 * Delegate type for handlers that receive a query about moving focus.
 */
namespace Welletec.Pilot.VisualElements.XceedDateTimeControls
{
    public delegate void QueryMoveFocusEventHandler( object sender, QueryMoveFocusEventArgs e );
}
