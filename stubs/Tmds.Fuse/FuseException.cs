// Stand-in for Tmds.Fuse.FuseException (Tmds.Fuse, the .NET binding to libfuse, is served by no
// registry): the error thrown when a mount or an unmount fails.
using System;

namespace Tmds.Fuse
{
    public class FuseException : Exception
    {
        public FuseException(string message)
            : base(message)
        {
        }

        public FuseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
