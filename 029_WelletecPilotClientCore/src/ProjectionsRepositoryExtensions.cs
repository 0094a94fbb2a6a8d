/*
 * Factory and convenience methods that build modifiers, apply changes and create server command
 * proxies over a repository. Every modifier is built on the cached adapter from AsBackend, so
 * modifiers from one repository share that adapter. The two internal factory delegates can be
 * replaced inside the assembly to change how general and message modifiers are created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.ClientCore
{
    public static class ProjectionsRepositoryExtensions
    {
        /// <summary>
        /// NewModifier and NewImportModifier both go through this delegate; they differ only in
        /// passing the User or the Import changeset source.
        /// </summary>
        internal static Func<IProjectionsRepository, ChangesetDataSource, MergeChangePolicy, IModifier> ModifierFactory
            = (repo, source, mergePolicy) => new Modifier(repo.AsBackend(), source, mergePolicy);

        /// <summary>
        /// Relies on the adapter implementing IMessagesBackend. It reads CurrentPerson().Id at
        /// creation, so a current person must exist when the modifier is made.
        /// </summary>
        internal static Func<IProjectionsRepository, IMessageModifier> MessageModifierFactory
            = repo => new MessageModifier((IMessagesBackend)repo.AsBackend(), repo.CurrentPerson().Id);

        public static TaskModifier NewTaskModifier(this IProjectionsRepository repository)
        {
            return new TaskModifier(repository.AsBackend());
        }

        public static IModifier NewModifier(this IProjectionsRepository repository, MergeChangePolicy mergePolicy = MergeChangePolicy.Default)
        {
            return ModifierFactory(repository, ChangesetDataSource.User, mergePolicy);
        }

        public static IModifier NewImportModifier(this IProjectionsRepository repository)
        {
            return ModifierFactory(repository, ChangesetDataSource.Import, MergeChangePolicy.Default);
        }

        public static IPersonModifier NewPersonModifier(this IProjectionsRepository repository)
        {
            return new PersonModifier(repository.AsBackend());
        }

        public static IMessageModifier NewMessageModifier(this IProjectionsRepository repository)
        {
            return MessageModifierFactory(repository);
        }

        public static DataModifier.NextTasks.TaskModifier NewNextTaskModifier(this IProjectionsRepository repository)
        {
            return new DataModifier.NextTasks.TaskModifier(repository.AsBackend());
        }

        /// <summary>
        /// Supplies no new file bodies and discards the returned changeset id.
        /// </summary>
        public static void Apply(this IProjectionsRepository repository, IEnumerable<INChange> changes)
        {
            Apply(repository, changes, Enumerable.Empty<Guid>());
        }

        /// <summary>
        /// Fixes the merge policy to Default and returns the Guid produced by the repository's
        /// Apply.
        /// </summary>
        public static Guid Apply(this IProjectionsRepository repository, IEnumerable<INChange> changes, IEnumerable<Guid> newFileBodies, ChangesetDataSource source = ChangesetDataSource.User, Guid? extensionId = null)
        {
            return repository.Apply(changes, newFileBodies, null, source, MergeChangePolicy.Default, extensionId);
        }

        /// <summary>
        /// This overload gives the call service a null processor name, while the next one passes
        /// the given name. Each call builds a new Marshaller and proxy; nothing is cached.
        /// </summary>
        public static T GetServerCommandProxy<T>(this IProjectionsRepository repository) where T : class
        {
            return new Marshaller(new ServerCommandCallService<T>(repository, null)).Get<T>();
        }

        public static T GetServerCommandProxy<T>(this IProjectionsRepository repository, string processorName) where T : class
        {
            return new Marshaller(new ServerCommandCallService<T>(repository, processorName)).Get<T>();
        }
    }
}
