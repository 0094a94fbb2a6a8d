/*
 * Extends ISignatureValidator with a check of whether a request's signature in a snapshot is
 * known.
 */
namespace Welletec.Pilot.SDK
{
    public interface IDocumentCryptoProvider : ISignatureValidator
    {
        bool IsKnownSignature(IDataObject document, IFilesSnapshot snapshot, ISignatureRequest request);
    }
}
