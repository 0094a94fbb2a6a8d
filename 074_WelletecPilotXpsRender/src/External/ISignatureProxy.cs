/*
 * Signature contract: permission checks by id or by display params, and person titles for
 * definitions, requests and signatures. It also covers signer and position lookups, refreshing the
 * signatures on the object, access to the ASN.1 helper, and a new object modifier.
 */
using System;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.Signatures;

namespace Welletec.Pilot.XpsRender.External
{
    public interface ISignatureProxy
    {
        /// <summary>
        /// signId is nullable here, unlike the non-null id GetSignerId takes.
        /// </summary>
        bool CanSign(Guid? signId);
        bool CanSign(SignatureDisplayParams signatureDisplayParam);
        string GetPersonTitleForDefinition(XpsSignatureDefinition signatureDefinition);
        string GetPersonTitleForDefinition(DSignatureRequest signatureRequest);
        Guid? GetSignerId(Guid signId);
        void ActualizeSignaturesInObject();
        /// <summary>
        /// Both overloads take the certificate subject and issuer strings, with either an XPS
        /// signature definition or a signature request.
        /// </summary>
        string GetPersonTitleForSignature(XpsSignatureDefinition definition, string subject, string certificateIssuer);
        string GetPersonTitleForSignature(DSignatureRequest signatureRequest, string subject, string certificateIssuer);
        /// <summary>
        /// Maps an int position id to an int person, both as plain ints without a nullable result.
        /// </summary>
        int GetPersonOnPosition(int positionId);
        IAsn1Helper GetAsn1Helper();
        IObjectModifier GetNewObjectModifier();
    }
}
