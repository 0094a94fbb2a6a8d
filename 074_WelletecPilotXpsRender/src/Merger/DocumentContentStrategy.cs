/*
 * Bit flags choosing which floating content is embedded into a document stream.
 */
using System;

namespace Welletec.Pilot.XpsRender.Merger
{
    [Flags]
    public enum DocumentContentStrategy
    {
        Standard = 0,
        EmbedGraphicLayer = 1,
        EmbedTextLabel = 2,
        EmbedBarcodes = 4,
        /// <summary>
        /// Combines all three embed bits: 1 | 2 | 4 = 7.
        /// </summary>
        EmbedFloatingElements = EmbedGraphicLayer | EmbedTextLabel | EmbedBarcodes
    }
}
