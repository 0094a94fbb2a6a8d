namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// What a signature row keeps of the provider that checks its signature: ICryptoProvider,
    /// ICryptoProvider2 or IDocumentCryptoProvider, whichever serves the signature.
    /// </summary>
    public interface ISignatureValidator
    {
    }
}
