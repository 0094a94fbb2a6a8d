/*
 * Name of the admin pipe that the worker's pipe server listens on.
 */
namespace Welletec.Pilot.BimServer.Worker.Pipes
{
    public class PipeName
    {
        public const string PIPE_BIM_ADMIN_NAME = "bim_admin";
    }
}
