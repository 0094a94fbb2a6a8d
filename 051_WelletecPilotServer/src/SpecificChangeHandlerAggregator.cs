/*
 * Combines several type-specific change handlers into one by passing the same object, change,
 * metadata storage and changeset to each of them.
 */
#pragma warning disable 0612

using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Агрегатор обработчиков специфичных атрибутов типов
    /// </summary>
    internal class SpecificChangeHandlerAggregator : ISpecificChangeHandler
    {
        private readonly IEnumerable<ISpecificChangeHandler> _handlers;

        public SpecificChangeHandlerAggregator(IEnumerable<ISpecificChangeHandler> handlers)
        {
            _handlers = handlers;
        }

        public async Task HandleAsync(DObject obj, INChange change, IMetadataStorage metadataStorage, INChangesetData changesetData)
        {
            // Handlers run one after another in enumeration order, each awaited before the next.
            // The first exception skips the rest, and an empty collection simply completes.
            foreach (var specificChangeHandler in _handlers)
            {
                await specificChangeHandler.HandleAsync(obj, change, metadataStorage, changesetData);
            }
        }
    }
}

#pragma warning restore 0612
