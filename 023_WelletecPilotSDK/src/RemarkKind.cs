using System;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// One kind of remark a type allows, with the colour it is drawn in.
    /// </summary>
    [Serializable]
    public class RemarkKind
    {
        public RemarkKind(string color, string kind)
        {
            ColorHex = color;
            Kind = kind;
        }

        public string ColorHex { get; }
        public string Kind { get; }
    }
}
