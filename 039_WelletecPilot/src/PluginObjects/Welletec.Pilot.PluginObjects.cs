/*
 * Importer parts that LoadPlugin instantiates and adds to the composition batch. Each holds one
 * MEF import for one SDK contract: single imports marked AllowDefault stay null when no plugin
 * exports the contract, and ImportMany fields hold every export. PluginLoaderBase.Resolve and
 * ResolveMany find an importer by its generic interface and return its GetImport, so a new
 * contract needs a new class marked ImportPartDefinitionType in this namespace.
 */
namespace Welletec.Pilot.PluginObjects
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    [ImportPartDefinitionType]
    internal class DocumentAnnotationsListToolbarImporter :
        IPartDefinitionImporter<SDK.Toolbar.IToolbar<SDK.DocumentAnnotationsListContext>>
    {
        /// <summary>
        /// AllowDefault leaves the field null when no plugin exports this toolbar; composition
        /// still fails if more than one does.
        /// </summary>
        [System.ComponentModel.Composition.Import(typeof(SDK.Toolbar.IToolbar<SDK.DocumentAnnotationsListContext>),
            AllowDefault = true)]
        private SDK.Toolbar.IToolbar<SDK.DocumentAnnotationsListContext> _toolbar;

        public SDK.Toolbar.IToolbar<SDK.DocumentAnnotationsListContext> GetImport()
        {
            return _toolbar;
        }

        /// <summary>
        /// Replaces an imported toolbar with a CrossDomainToolbar around it, so GetImport hands out
        /// the wrapper; GetImport returns the plugin's own object only if it is called before this
        /// runs.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_toolbar != null)
            {
                _toolbar = new CrossDomainWrappers.CrossDomainToolbar<SDK.DocumentAnnotationsListContext>(_toolbar);
            }
        }
    }

    [ImportPartDefinitionType]
    internal class DocumentCryptoProviderImporter : IPartDefinitionImporter<SDK.IDocumentCryptoProvider>
    {
        /// <summary>
        /// Null when no plugin exports IDocumentCryptoProvider.
        /// </summary>
        [System.ComponentModel.Composition.Import(typeof(SDK.IDocumentCryptoProvider), AllowDefault = true)]
        private SDK.IDocumentCryptoProvider _documentCryptoProvider;

        public SDK.IDocumentCryptoProvider GetImport()
        {
            return _documentCryptoProvider;
        }

        /// <summary>
        /// Empty: the import is handed out exactly as composed.
        /// </summary>
        public void OnImportsSatisfied()
        {
        }
    }

    [ImportPartDefinitionType]
    internal class CryptoProviderImporter : IPartDefinitionImporter<SDK.ICryptoProvider>
    {
        [System.ComponentModel.Composition.Import(typeof(SDK.ICryptoProvider), AllowDefault = true)]
        private SDK.ICryptoProvider _cryptoProvider;

        public SDK.ICryptoProvider GetImport()
        {
            return _cryptoProvider;
        }

        public void OnImportsSatisfied()
        {
        }
    }

    /// <summary>
    /// Each crypto interface version is a separate contract with its own importer; an export under
    /// one contract does not fill the others.
    /// </summary>
    [ImportPartDefinitionType]
    internal class CryptoProvider2Importer : IPartDefinitionImporter<SDK.ICryptoProvider2>
    {
        [System.ComponentModel.Composition.Import(typeof(SDK.ICryptoProvider2), AllowDefault = true)]
        private SDK.ICryptoProvider2 _cryptoProvider;

        /// <summary>
        /// Returns the ICryptoProvider2 import, or null if none was exported.
        /// </summary>
        public SDK.ICryptoProvider2 GetImport()
        {
            return _cryptoProvider;
        }

        public void OnImportsSatisfied()
        {
        }
    }

    [ImportPartDefinitionType]
    internal class CryptoProvider3Importer : IPartDefinitionImporter<SDK.ICryptoProvider3>
    {
        [System.ComponentModel.Composition.Import(typeof(SDK.ICryptoProvider3), AllowDefault = true)]
        private SDK.ICryptoProvider3 _cryptoProvider;

        public SDK.ICryptoProvider3 GetImport()
        {
            return _cryptoProvider;
        }

        public void OnImportsSatisfied()
        {
        }
    }
    [ImportPartDefinitionType]
    internal class CertificateManagerImporter : IPartDefinitionImporter<SDK.ICertificateManager>
    {
        /// <summary>
        /// Null unless a plugin exports ICertificateManager.
        /// </summary>
        [System.ComponentModel.Composition.Import(typeof(SDK.ICertificateManager), AllowDefault = true)]
        private SDK.ICertificateManager _certificateManager;

        public SDK.ICertificateManager GetImport()
        {
            return _certificateManager;
        }

        public void OnImportsSatisfied()
        {
        }
    }


    /// <summary>
    /// AllowDefault here too: an absent automation signer yields null from Resolve rather than a
    /// composition error.
    /// </summary>
    [ImportPartDefinitionType]
    internal class AutomationSignerImporter : IPartDefinitionImporter<SDK.IAutomationSigner>
    {
        [System.ComponentModel.Composition.Import(typeof(SDK.IAutomationSigner), AllowDefault = true)]
        private SDK.IAutomationSigner _automationSigner;

        public SDK.IAutomationSigner GetImport()
        {
            return _automationSigner;
        }

        public void OnImportsSatisfied()
        {
        }
    }

    [ImportPartDefinitionType]
    internal class CertificateSelectorImporter : IPartDefinitionImporter<SDK.ICertificateSelector>
    {
        /// <summary>
        /// The field is named _certificateManager but imports ICertificateSelector.
        /// </summary>
        [System.ComponentModel.Composition.Import(typeof(SDK.ICertificateSelector), AllowDefault = true)]
        private SDK.ICertificateSelector _certificateManager;

        public SDK.ICertificateSelector GetImport()
        {
            return _certificateManager;
        }

        public void OnImportsSatisfied()
        {
        }
    }



    [ImportPartDefinitionType]
    internal class PdfStamperPluginsImporter : IPartDefinitionImporterMany<SDK.IPdfStamper>
    {
        /// <summary>
        /// Starts empty, so GetImport gives an empty sequence before composition; composing
        /// replaces it with all exported stampers.
        /// </summary>
        [System.ComponentModel.Composition.ImportMany(typeof(SDK.IPdfStamper))]
        private IEnumerable<SDK.IPdfStamper> _pdfStampers = Enumerable.Empty<SDK.IPdfStamper>();

        /// <summary>
        /// Returns the same sequence object on each call; callers enumerate the collection that MEF
        /// set.
        /// </summary>
        public IEnumerable<SDK.IPdfStamper> GetImport()
        {
            return _pdfStampers;
        }

        public void OnImportsSatisfied()
        {
        }
    }

    [ImportPartDefinitionType]
    internal class HtmlRendererPluginsImporter : IPartDefinitionImporterMany<SDK.IHtmlRenderer>
    {
        /// <summary>
        /// Same pattern for HTML renderers; ResolveMany returns this sequence directly.
        /// </summary>
        [System.ComponentModel.Composition.ImportMany(typeof(SDK.IHtmlRenderer))]
        private IEnumerable<SDK.IHtmlRenderer> _htmlRenderer = Enumerable.Empty<SDK.IHtmlRenderer>();

        public IEnumerable<SDK.IHtmlRenderer> GetImport()
        {
            return _htmlRenderer;
        }

        public void OnImportsSatisfied()
        {
        }
    }

    
    /// <summary>
    /// Collects every ISettingsFeature2 export; with none, composition leaves an empty sequence.
    /// </summary>
    [ImportPartDefinitionType]
    internal class CommonSettingsImporter2 : IPartDefinitionImporterMany<SDK.ISettingsFeature2>
    {
        [System.ComponentModel.Composition.ImportMany(typeof(SDK.ISettingsFeature2))]
        private IEnumerable<SDK.ISettingsFeature2> _settingFeatures2 = Enumerable.Empty<SDK.ISettingsFeature2>();

        public IEnumerable<SDK.ISettingsFeature2> GetImport()
        {
            return _settingFeatures2;
        }

        /// <summary>
        /// Nothing to adjust after composition.
        /// </summary>
        public void OnImportsSatisfied()
        {
        }
    }
}
