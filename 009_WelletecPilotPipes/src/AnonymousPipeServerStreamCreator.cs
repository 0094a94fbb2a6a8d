/*
 * Creates the writing end of an anonymous pipe, with a non-inheritable handle and a 4096-byte
 * buffer.
 */
using System.IO;
using System.IO.Pipes;

namespace Welletec.Pilot.Pipes
{
    public class AnonymousPipeServerStreamCreator
    {
        public static AnonymousPipeServerStream CreateStream()
        {
            return new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.None, PipeConsts.BufferSize);
        }
    }
}
