/*
 * Holds a single string constant, bim_admin, shared as a name.
 */
namespace Welletec.Pilot.BimServer.Worker.Pipes
{
    public class PipeName
    {
        public const string PIPE_BIM_ADMIN_NAME = @"bim_admin";
    }
}
