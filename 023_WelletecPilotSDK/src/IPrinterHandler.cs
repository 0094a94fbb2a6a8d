namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Used to handle tasks to print with custom driver component.
    /// </summary>
    public interface IPrinterHandler
    {
        /// <summary>
        /// Prints content of provided stream of xml print ticket format.
        /// </summary>
        bool Handle(System.IO.Stream printTicketStream);
    }
}
