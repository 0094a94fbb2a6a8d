/*
 * Gathers every exported IPostCommitListener part through MEF. Once composition fills the field,
 * OnImportsSatisfied turns it into a list, so all later GetImport calls return one fixed
 * collection or null.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.ServerExtensions.SDK;
using ImportPartDefinitionTypeAttribute = Welletec.Pilot.Common.Extensions.ImportPartDefinitionTypeAttribute;

namespace Welletec.Pilot.Server.Extensions
{
    [ImportPartDefinitionType]
    class PostCommitListenerImporter : Welletec.Pilot.Common.Extensions.IPartDefinitionImporterMany<IPostCommitListener>
    {
        [ImportMany(typeof(IPostCommitListener))]
        private IEnumerable<IPostCommitListener> _postCommitListeners;

        public IEnumerable<IPostCommitListener> GetImport()
        {
            return _postCommitListeners;
        }

        public void OnImportsSatisfied()
        {
            _postCommitListeners = _postCommitListeners?.ToList();
        }
    }
}
