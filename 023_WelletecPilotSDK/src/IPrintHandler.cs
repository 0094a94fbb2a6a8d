/*
 * Receives printed-document info through Handle, which returns a bool result to its caller.
 */
namespace Welletec.Pilot.SDK
{
    public interface IPrintHandler
    {
        bool Handle(IPrintedDocumentInfo printTicket);
    }
}
