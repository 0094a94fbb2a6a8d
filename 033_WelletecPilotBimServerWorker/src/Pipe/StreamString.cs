/*
 * ReadAnswer always returns null and SendCommand always returns 1, whatever string is passed.
 */
namespace Welletec.Pilot.BimServer.Worker.Pipe
{
    public class StreamString
    {
        public string ReadAnswer()
        {
            return null;
        }

        public int SendCommand(string outString)
        {
            return 1;
        }
    }
}
