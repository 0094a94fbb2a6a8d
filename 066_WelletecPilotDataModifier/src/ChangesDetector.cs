/*
 * This is the entry point for working out the changes that follow from a batch of object changes.
 * GetDependentChangesAsync copies each incoming change with a cloned new object and seeds a
 * ChangesDetectorContext with the copies. It then passes every change through a fixed chain of
 * processors, which record further edits through the shared context, and returns everything the
 * context collected. Subclasses can add processors to the end of the chain by overriding
 * GetChangeProcessors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    /// <summary>
    /// Детектор зависимых изменений
    /// </summary>
    public class ChangesDetector : IChangesDetector
    {
        private readonly IObjectLoader _objectLoader;
        private readonly Func<INMetadata> _getMetadata;
        private readonly IObjectSecurity _objectSecurity;

        /// <summary>
        /// Создаёт экземпляр <see cref="ChangesDetector"/>
        /// </summary>
        /// <param name="objectLoader">Объектный лоадер для обхода и чтения объектов</param>
        /// <param name="getMetadata">Метод получения метаинформации до типах</param>
        /// <param name="objectSecurity">Сервис работы с правами на объекте</param>
        /// <exception cref="ArgumentNullException"></exception>
        public ChangesDetector(IObjectLoader objectLoader, Func<INMetadata> getMetadata, IObjectSecurity objectSecurity)
        {
            _objectLoader = objectLoader ?? throw new ArgumentNullException(nameof(objectLoader));
            _getMetadata = getMetadata ?? throw new ArgumentNullException(nameof(getMetadata));
            _objectSecurity = objectSecurity ?? throw new ArgumentNullException(nameof(objectSecurity));
        }

        /// <inheritdoc />
        public async Task<IReadOnlyCollection<DChange>> GetDependentChangesAsync(IEnumerable<INChange> changes, INPerson currentPerson)
        {
            // Cloning New keeps the caller's objects untouched, because processors edit the
            // clones.
            var localChanges = changes.Select(x => new DChange(x.Old?.Dto, x.New.Clone(), x.HistoryItemId))
                .ToList();

            // Metadata is fetched once per call, so a single batch sees one consistent version of
            // it.
            var context = new ChangesDetectorContext(localChanges, _objectLoader, _getMetadata(), _objectSecurity, currentPerson);
            await ProcessChangesAsync(localChanges, context);
            return context.GetChanges();
        }

        /// <summary>
        /// Only the given changes are looped over; objects that processors add to the context are
        /// not themselves passed through the processors.
        /// </summary>
        public async Task ProcessChangesAsync(IEnumerable<DChange> changes, IChangesDetectorContext context)
        {
            foreach (var change in changes)
            {
                // Fresh processor instances are created for each change, in a fixed order. Later
                // processors see earlier edits because the context returns the same writable
                // object for an id it already holds.
                foreach (var processor in GetChangeProcessorsCore())
                {
                    await processor.ProcessAsync(change, context);
                }
            }
        }

        private IEnumerable<IDependentChangesProcessor> GetChangeProcessorsCore()
        {
            yield return new ContextProcessor();
            yield return new ChangeParentProcessor();
            yield return new SecretInfoProcessor();
            yield return new DeletedPermanentlyStateProcessor();
            yield return new InRecycleBinProcessor();
            yield return new FreezeProcessor();
            yield return new LockProcessor();
            yield return new RelationsProcessor();
            // Processors from subclasses always run after the built-in ones.
            foreach (var processor in GetChangeProcessors())
            {
                yield return processor;
            }
        }

        protected virtual IEnumerable<IDependentChangesProcessor> GetChangeProcessors()
        {
            // By default no extra processors are added.
            yield break;
        }
    }
}
