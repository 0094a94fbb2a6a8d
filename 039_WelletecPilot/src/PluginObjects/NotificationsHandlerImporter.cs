/*
 * Fetches the optional MEF export of the notifications handler and replaces it with a
 * CrossDomainNotificationsHandler wrapper once imports are satisfied.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers;
using Welletec.Pilot.SDK;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class NotificationsHandlerImporter : IPartDefinitionImporter<INotificationsHandler>
    {
        [Import(typeof (INotificationsHandler), AllowDefault = true)]
        private INotificationsHandler _notificationsHandler;

        public INotificationsHandler GetImport()
        {
            return _notificationsHandler;
        }

        /// <summary>
        /// Only a non-null handler is wrapped, so without an export GetImport returns null. Calls
        /// made before this point get the raw handler, not the wrapper.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_notificationsHandler != null)
                _notificationsHandler = new CrossDomainNotificationsHandler(_notificationsHandler);
        }
    }
}
