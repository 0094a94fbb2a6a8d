/*
 * Holds an exception's message text as a simple settable data object.
 */
namespace Welletec.Pilot.Transport
{
    public class JsonDataForException
    {
        public string MessageText { get; set; }
    }
}
