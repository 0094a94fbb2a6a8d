namespace Welletec.Pilot.XpsRender.Signatures
{
    public enum SignatureCheckResult
    {
        Valid = 0,
        Invalid = 1,
        NotSupported = 2,
        // Named by the desktop client (038).
        UnknownSignatureStatus = 3
    }
}
