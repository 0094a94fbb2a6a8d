/*
 * Holds the fixed name of the administration pipe, "bim_admin", as a constant.
 */
namespace Welletec.Pilot.BimServer.Worker.Pipe
{
    public class PipeName
    {
        public const string PIPE_BIM_ADMIN_NAME = "bim_admin";
    }
}
