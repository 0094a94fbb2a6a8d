/*
 * Fetches the optional MEF export of the new tab page and wraps it in CrossDomainNewTabPage before
 * GetImport returns it.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class NewTabPageImporter : IPartDefinitionImporter<INewTabPage>
    {
        [Import(typeof(INewTabPage), AllowDefault = true)]
        private INewTabPage _newTabPage;

        public INewTabPage GetImport()
        {
            return _newTabPage;
        }

        /// <summary>
        /// A missing export remains null, and until this method runs GetImport returns the
        /// unwrapped page.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_newTabPage != null)
                _newTabPage = new CrossDomainNewTabPage(_newTabPage);
        }
    }
}
