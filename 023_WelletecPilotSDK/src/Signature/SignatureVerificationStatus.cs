namespace Welletec.Pilot.SDK.Signature
{
    /// <summary>
    /// How far an imported signature was checked. None, the default, is a signature not checked yet.
    /// </summary>
    public enum SignatureVerificationStatus
    {
        None,
        HashChecked
    }
}
