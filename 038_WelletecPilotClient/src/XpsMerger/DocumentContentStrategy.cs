/*
 * Bit flags that choose which extra layers to embed in produced content.
 */
using System;

namespace Welletec.Pilot.Client.XpsMerger
{
    [Flags]
    public enum DocumentContentStrategy
    {
        Standard = 0x00,
        EmbedGraphicLayer = 0x01,
        EmbedTextLabel = 0x02,
        EmbedBarcodes = 0x04,
        /// <summary>
        /// Equals 0x01 | 0x02 | 0x04.
        /// </summary>
        EmbedFloatingElements = 0x07//all
    }
}
