/*
 * Gathers every IXpsAnnotationHandler export through MEF for GetImport, copying them into a list
 * once imports are satisfied.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// MEF-импортер обработчиков перехвата событий при работе с графическими объектами
    /// </summary>
    [ImportPartDefinitionType]
    internal class XpsAnnotationHandlerImporterMany : IPartDefinitionImporterMany<IXpsAnnotationHandler>
    {
        /// <summary>
        /// Because the field starts empty, GetImport yields no handlers, not null, before
        /// composition sets it.
        /// </summary>
        [ImportMany(typeof (IXpsAnnotationHandler))]
        private IEnumerable<IXpsAnnotationHandler> _handlers = Enumerable.Empty<IXpsAnnotationHandler>();

        public IEnumerable<IXpsAnnotationHandler> GetImport()
        {
            return _handlers;
        }

        public void OnImportsSatisfied()
        {
            // Copies into a list; the ?. operator keeps a null field null.
            _handlers = _handlers?.ToList();
        }
    }
}
