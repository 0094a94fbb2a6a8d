using System;

namespace Welletec.Pilot.ClientCore
{
    /// <summary>
    /// The XPS merger tab as the client's merger service hands it out: saves the merged document
    /// to a file and calls back once it is written (the older form of IDocumentMergerTab).
    /// </summary>
    public interface IXpsMergerTab
    {
        void SaveTo(string filepath, Action onCompleted);
    }
}
