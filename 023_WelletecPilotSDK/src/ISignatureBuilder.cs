/*
 * Fills in the signature started by ISignatureModifier.Add. Every With… method returns the
 * builder, so calls chain. The values set here cover database and object ids, position, role,
 * sign, public key OID and CAdES type, along with flags for additional and advancement-required
 * signatures.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK
{
    public interface ISignatureBuilder
    {
        ISignatureBuilder WithDatabaseId(Guid databaseId);
        ISignatureBuilder WithPositionId(int positionId);
        ISignatureBuilder WithRole(string role);
        ISignatureBuilder WithSign(string sign);
        ISignatureBuilder WithRequestSigner(string requestSigner);
        ISignatureBuilder WithIsAdditional(bool value);
        ISignatureBuilder WithObjectId(Guid objectId);
        ISignatureBuilder WithPublicKeyOid(string publicKeyOid);
        ISignatureBuilder WithLastSignCadesType(CadesType cadesType);
        ISignatureBuilder WithIsAdvancementRequired(bool isAdvancementRequired);
    }
}
