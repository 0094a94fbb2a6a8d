/*
 * Holds a list of native pointers to recognized text; the class itself neither allocates nor
 * releases them.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.TileRender
{
    internal class RecognizedText
    {
        public List<IntPtr> Texts { get; } = new List<IntPtr>();
    }
    
}
