/*
 * Holds the pipe's name as one shared constant for both ends.
 */
namespace Welletec.Pilot.BimServer.Worker.Pipe
{
    public class PipeName
    {
        public const string PIPE_BIM_ADMIN_NAME = "bim_admin";
    }
}
