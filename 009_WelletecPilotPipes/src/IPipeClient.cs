/*
 * Client contract: connect with a timeout, send one command, return the string reply.
 */
namespace Welletec.Pilot.Pipes
{
    public interface IPipeClient
    {
        void Start(int timeout = 1000);
        void Stop();
        string SendMessage(PipeCommand command);
    }
}
