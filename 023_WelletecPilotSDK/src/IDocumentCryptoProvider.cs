namespace Welletec.Pilot.SDK
{
    public interface IDocumentCryptoProvider
    {
        bool IsKnownSignature(IDataObject document, IFilesSnapshot snapshot, ISignatureRequest request);
    }
}
