/*
 * Fills in a DSignatureRequest through chained calls. Each With method writes one field of the
 * request given to the constructor and returns the same builder, so calls can come in any order.
 * The request is changed in place and not copied. PluginSignatureModifier.Add hands over the same
 * instance it has just passed to AddSignatureRequest, so later With calls write into that same
 * object. Dispose does nothing.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class PluginSignatureBuilder : ISignatureBuilder
    {
        private readonly DSignatureRequest _signatureRequest;

        public PluginSignatureBuilder(DSignatureRequest signatureRequest)
        {
            _signatureRequest = signatureRequest;
        }

        /// <summary>
        /// Marked Obsolete but still sets DatabaseId on the request.
        /// </summary>
        [Obsolete]
        public ISignatureBuilder WithDatabaseId(Guid databaseId)
        {
            _signatureRequest.DatabaseId = databaseId;
            return this;
        }
       
        public ISignatureBuilder WithPositionId(int positionId)
        {
            _signatureRequest.PositionId = positionId;
            return this;
        }
     
        public ISignatureBuilder WithRole(string role)
        {
            _signatureRequest.Role = role;
            return this;
        }
        
        /// <summary>
        /// Adds to the Signs collection instead of replacing it, so calling WithSign twice leaves
        /// two entries. Every other method overwrites its field, and the last call wins.
        /// </summary>
        public ISignatureBuilder WithSign(string sign)
        {
            _signatureRequest.Signs.Add(sign);
            return this;
        }
      
        public ISignatureBuilder WithRequestSigner(string requestSigner)
        {
            _signatureRequest.RequestedSigner = requestSigner;
            return this;
        }
     
        public ISignatureBuilder WithIsAdditional(bool value)
        {
            _signatureRequest.IsAdditional = value;
            return this;
        }
     
        public ISignatureBuilder WithObjectId(Guid objectId)
        {
            _signatureRequest.ObjectId = objectId;
            return this;
        }

        public ISignatureBuilder WithPublicKeyOid(string publicKeyOid)
        {
            _signatureRequest.PublicKeyOid = publicKeyOid;
            return this;
        }

        public ISignatureBuilder WithLastSignCadesType(CadesType cadesType)
        {
            _signatureRequest.LastSignCadesType = cadesType;
            return this;
        }

        public ISignatureBuilder WithIsAdvancementRequired(bool isAdvancementRequired)
        {
            _signatureRequest.IsAdvancementRequired = isAdvancementRequired;
            return this;
        }

        public void Dispose()
        {
        }
    }
}
