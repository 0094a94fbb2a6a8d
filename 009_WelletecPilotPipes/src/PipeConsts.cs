/*
 * Shared 4096-byte buffer size used for the pipe streams created here.
 */
namespace Welletec.Pilot.Pipes
{
    public class PipeConsts
    {
        public const int BufferSize = 4096;
    }
}
