using System.IO;
using System.IO.Pipes;

namespace Welletec.Pilot.Pipes
{
    public class AnonymousPipeServerStreamCreator
    {
        public static AnonymousPipeServerStream CreateStream()
        {
            return new AnonymousPipeServerStream(PipeDirection.InOut, HandleInheritability.None, PipeConsts.BufferSize);
        }
    }
}
