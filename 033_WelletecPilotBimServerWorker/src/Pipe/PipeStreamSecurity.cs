/*
 * Offers a per-user permission check whose body is empty, so every call returns normally.
 */
namespace Welletec.Pilot.BimServer.Worker.Pipe
{
    public class PipeStreamSecurity
    {
        public void CheckPermissions(string userName)
        {
        }
    }
}
