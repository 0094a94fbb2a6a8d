namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// An ARGB color, one byte a channel.
    /// </summary>
    public readonly struct Color
    {
        public Color(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public byte A { get; }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }
    }
}
