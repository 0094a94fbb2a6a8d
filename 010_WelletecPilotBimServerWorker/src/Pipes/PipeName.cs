/*
 * Holds the admin pipe name that PipeServerController passes to its pipe server.
 */
namespace Welletec.Pilot.BimServer.Worker.Pipes
{
    public class PipeName
    {
        public const string PIPE_BIM_ADMIN_NAME = "bim_admin";
    } 
}
