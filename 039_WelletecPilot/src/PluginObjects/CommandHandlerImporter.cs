/*
 * Collects every ICommandHandler export through MEF and hands the collection out via GetImport,
 * turning it into a list once composition finishes.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.SDK.Commands;

namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class CommandHandlerImporter : IPartDefinitionImporterMany<ICommandHandler>
    {
        [ImportMany(typeof (ICommandHandler))]
        private IEnumerable<ICommandHandler> _commandHandlers = Enumerable.Empty<ICommandHandler>();

        public IEnumerable<ICommandHandler> GetImport()
        {
            return _commandHandlers;
        }

        public void OnImportsSatisfied()
        {
            // ToList copies the imports into a list, and the ?. operator leaves a null field null.
            _commandHandlers = _commandHandlers?.ToList();
        }
    }
}
