/*
 * Declares a Tmds.Fuse mount option that carries only a single-thread flag.
 */
namespace Tmds.Fuse
{
    public class MountOptions
    {
        public bool SingleThread { get; set; }
    }
}
