/*
 * Takes raw signature bytes and returns certificate bytes for the time stamp.
 */
namespace Welletec.Pilot.XpsRender.External
{
    public interface IAsn1Helper
    {
        byte[] GetTimeStampCertificate(byte[] signatureData);
    }
}
