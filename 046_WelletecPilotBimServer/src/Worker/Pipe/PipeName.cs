/*
 * Name of the named pipe that admin clients open on the local machine.
 */
namespace Welletec.Pilot.BimServer.Worker.Pipe
{
    public class PipeName
    {
        public const string PIPE_BIM_ADMIN_NAME = "bim_admin";
    }
}
