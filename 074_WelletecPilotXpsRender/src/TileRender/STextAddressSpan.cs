namespace Welletec.Pilot.XpsRender.TileRender
{
    /// <summary>
    /// A text range from Start; End may be null, e.g. when Increment ran past the page end.
    /// </summary>
    public class STextAddressSpan
    {
        public readonly STextAddress Start;
        public readonly STextAddress? End;

        public STextAddressSpan(STextAddress start, STextAddress? end)
        {
            Start = start;
            End = end;
        }
    }
}
