/*
 * A stream with reference-count hooks: StreamRef calls AddRef when it is created and RemoveRef
 * when it is disposed.
 */
using System.IO;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    internal abstract class RefStream : Stream
    {
        public abstract void AddRef();

        public abstract void RemoveRef();
    }
}
