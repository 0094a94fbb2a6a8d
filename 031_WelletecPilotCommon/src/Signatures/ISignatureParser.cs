namespace Welletec.Pilot.Common.Signatures
{
    /// <summary>
    /// Reads facts about a CMS signature.
    /// </summary>
    public interface ISignatureParser
    {
        string GetAlgorithmOid();
    }
}
