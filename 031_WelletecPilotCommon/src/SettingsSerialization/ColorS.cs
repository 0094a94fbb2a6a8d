using System;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Serializable ARGB colour with settable properties, for saved settings.
    /// </summary>
    [Serializable]
    public class ColorS
    {
        public ColorS()
        {
        }

        public ColorS(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }
    }
}
