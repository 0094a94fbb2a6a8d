/*
 * Declares a provider that returns a file's content as a stream under a strategy, the bit-flag
 * strategy enum, and an XpsMergerTab whose SaveTo does nothing.
 */
using System;
using System.IO;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Merger;

namespace Welletec.Pilot.Client.XpsMerger
{
    public interface IXpsFileContentProvider
    {
        Stream GetStream(IFileInfo fileInfo, XpsContentStrategy strategy);
    }

    /// <summary>
    /// Values are powers of two, so they combine with bitwise OR; Standard is zero, meaning no
    /// embedding.
    /// </summary>
    [Flags]
    public enum XpsContentStrategy
    {
        Standard = 0,

        EmbedGraphicLayer = 1,
        EmbedTextLabel = 2,
        EmbedBarcodes = 4,

        /// <summary>
        /// 1 | 2 | 4 = 7, all three embedding flags set.
        /// </summary>
        EmbedFloatingElements = EmbedGraphicLayer | EmbedTextLabel | EmbedBarcodes
    }
}

namespace Welletec.Pilot.Client.Services.XpsMergerService
{
    public class XpsMergerTab : IXpsMergerTab
    {
        public void SaveTo(string filepath, Action onCompleted)
        {

        }
    }
}
