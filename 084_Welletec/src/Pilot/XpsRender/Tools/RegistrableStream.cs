/*
 * Stream base that adds an abstract registration flag and a Register operation.
 */
using System.IO;

namespace Welletec.Pilot.XpsRender.Tools
{
    public abstract class RegistrableStream : Stream
    {
        public abstract bool IsRegistered { get; }

        public abstract void Register();
    }
}
