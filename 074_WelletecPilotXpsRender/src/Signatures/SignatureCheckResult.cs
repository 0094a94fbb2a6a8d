namespace Welletec.Pilot.XpsRender.Signatures
{
    public enum SignatureCheckResult
    {
        Valid = 0,
        Invalid = 1,
        NotSupported = 2
    }
}
