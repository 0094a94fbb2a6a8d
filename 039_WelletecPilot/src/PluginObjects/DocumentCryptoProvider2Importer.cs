/*
 * Holds the crypto provider that composition injects into the private field and returns it from
 * GetImport.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class DocumentCryptoProvider2Importer : IPartDefinitionImporter<ICryptoProvider>, IPartImportsSatisfiedNotification, IImportConstraint<ICryptoProvider>
    {
        /// <summary>
        /// With AllowDefault, composition succeeds even when no provider is exported, so the field
        /// stays null and GetImport returns null.
        /// </summary>
        [Import(typeof(ICryptoProvider), AllowDefault = true)]
        private ICryptoProvider _cryptoProvider;

        public ICryptoProvider GetImport()
        {
            return _cryptoProvider;
        }

        public void OnImportsSatisfied()
        {
        }
    }
}
