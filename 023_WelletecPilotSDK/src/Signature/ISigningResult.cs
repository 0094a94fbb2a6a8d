using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK.Signature
{
    public interface ISigningResult
    {
        string SignatureBase64 { get; }
        string PublicKeyOid { get; }
        CadesType CadesType { get; }
        bool IsAdvancementRequired { get; }
    }
}
