/*
 * Carries a FileInfo to event handlers. It is set once in the constructor and exposed read-only.
 */
using System;
using Welletec.Pilot.XpsRender.Merger;

namespace Welletec.Pilot.XpsMerger
{
    public class RenderEventArgs : EventArgs
    {
        private readonly FileInfo _fileInfo;

        public FileInfo FileInfo
        {
            get { return _fileInfo ; }
        }

        public RenderEventArgs(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }
    }
}
