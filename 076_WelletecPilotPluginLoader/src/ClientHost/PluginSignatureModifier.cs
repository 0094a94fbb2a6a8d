/*
 * Queues signature-request changes on an IObjectChangeBuilder for the files chosen by a plugin
 * predicate. Plugin predicates take SDK interfaces, so each one is wrapped in a lambda that first
 * converts the inner file or signature through CrossDomainObjects.DataObjects.Create and then
 * tests it. Add returns a PluginSignatureBuilder over the new request. The Set methods address an
 * existing request by its id.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class PluginSignatureModifier : ISignatureModifier
    {
        private readonly Predicate<IFile> _findFiles;
        private readonly IObjectChangeBuilder _changeBuilder;

        public PluginSignatureModifier(Predicate<IFile> findFiles, IObjectChangeBuilder changeBuilder)
        {
            _findFiles = findFiles;
            _changeBuilder = changeBuilder;
        }

        public ISignatureBuilder Add(Guid id)
        {
            var request = new DSignatureRequest() { Id = id };
            // The same request instance goes to the change builder and to the returned builder, so
            // the builder's With calls write into the object passed here.
            _changeBuilder.AddSignatureRequest(f => _findFiles(CrossDomainObjects.DataObjects.Create(f)), request);
            return new PluginSignatureBuilder(request);
        }

        public ISignatureModifier Remove(Predicate<ISignature> findSignature)
        {
            int index;
            // The out index reported by the change builder is discarded.
            _changeBuilder.RemoveSignatureRequest(f => _findFiles(CrossDomainObjects.DataObjects.Create(f)),
                s => findSignature(CrossDomainObjects.DataObjects.Create(s)), out index);
            return this;
        }

        public void SetSign(Guid id, string sign)
        {
            // Null or empty signs are rejected with ArgumentNullException before anything reaches
            // the change builder.
            if (string.IsNullOrEmpty(sign))
                throw new ArgumentNullException(nameof(sign));
            _changeBuilder.SetSignToSignatureRequest(id, sign);
        }

        public ISignatureModifier SetPublicKeyOid(Guid id, string publicKeyOid)
        {
            _changeBuilder.SetPublicKeyOidToSignatureRequest(id, publicKeyOid);
            return this;
        }

        public ISignatureModifier SetLastSignCadesType(Guid id, CadesType cadesType)
        {
            _changeBuilder.SetLastSignCadesTypeToSignatureRequest(id, cadesType);
            return this;
        }

        public ISignatureModifier SetIsAdvancementRequired(Guid id, bool isAdvancementRequired)
        {
            _changeBuilder.SetIsAdvancementRequiredToSignatureRequest(id, isAdvancementRequired);
            return this;
        }

        public void Dispose()
        {
        }
    }
}
