/*
 * Edits a set of signatures. Add starts a builder for a new signature id, Remove drops every
 * signature the predicate matches, and the Set… methods update one signature by id. Most calls
 * return the modifier for chaining, but SetSign returns void and so ends a chain.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK
{
    public interface ISignatureModifier
    {
        ISignatureBuilder Add(Guid id);
        ISignatureModifier Remove(Predicate<ISignature> findSignature);
        void SetSign(Guid id, string sign);
        ISignatureModifier SetPublicKeyOid(Guid id, string publicKeyOid);
        ISignatureModifier SetLastSignCadesType(Guid id, CadesType cadesType);
        ISignatureModifier SetIsAdvancementRequired(Guid id, bool isAdvancementRequired);
    }
}
