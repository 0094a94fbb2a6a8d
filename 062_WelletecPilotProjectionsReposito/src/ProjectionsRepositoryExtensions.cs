/*
 * Extension methods that create modifiers bound to a repository through its cached backend
 * adapter, plus shortcuts for Apply and for server-command proxies. The general modifier and the
 * message modifier are built through two replaceable static delegates, so code in this assembly
 * can change how they are constructed; the other modifiers are constructed directly.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DataModifier.NextTasks;
using Welletec.Pilot.DataModifier.Objects;
using Welletec.Pilot.Transport;
using TaskModifier = Welletec.Pilot.DataModifier.NextTasks.TaskModifier;

namespace Welletec.Pilot.ProjectionsRepository
{
    public static class ProjectionsRepositoryExtensions
    {
        /// <summary>
        /// Reassigning this changes what both NewModifier and NewImportModifier return, for every
        /// caller, because it is a single static field.
        /// </summary>
        internal static Func<IProjectionsRepository, ChangesetDataSource, MergeChangePolicy, IModifier> ModifierFactory = 
            (repo, source, mergePolicy) => new Modifier(repo.AsBackend(), source, mergePolicy, true);

        /// <summary>
        /// CurrentPerson() is read once, when the modifier is created, and its Id is fixed for that
        /// modifier.
        /// </summary>
        internal static Func<IProjectionsRepository, IMessageModifier> MessageModifierFactory =
            (repo) => new MessageModifier(repo.AsBackend(), repo.CurrentPerson().Id);


        public static IModifier NewModifier(this IProjectionsRepository repository, MergeChangePolicy mergePolicy = MergeChangePolicy.Deny)
        {
            return ModifierFactory(repository, ChangesetDataSource.Native, mergePolicy);
        }

        /// <summary>
        /// Same modifier as NewModifier, but changes are tagged as coming from import and the merge
        /// policy is fixed to Deny.
        /// </summary>
        public static IModifier NewImportModifier(this IProjectionsRepository repository)
        {
            return ModifierFactory(repository, ChangesetDataSource.Imported, MergeChangePolicy.Deny);
        }

        public static IPersonModifier NewPersonModifier(this IProjectionsRepository repository)
        {
            return new PersonModifier(repository.AsBackend());
        }

        public static IMessageModifier NewMessageModifier(this IProjectionsRepository repository)
        {
            return MessageModifierFactory(repository);
        }

        /// <summary>
        /// Returns the TaskModifier in the DataModifier namespace. The TaskModifier alias at the
        /// top of the file refers to the NextTasks type, which is used by NewNextTaskModifier
        /// instead.
        /// </summary>
        public static DataModifier.TaskModifier NewTaskModifier(this IProjectionsRepository repository)
        {
            return new DataModifier.TaskModifier(repository.AsBackend());
        }

        public static TaskModifier NewNextTaskModifier(this IProjectionsRepository repository)
        {
            return new TaskModifier(repository.AsBackend());
        }

        public static IAnnotationModifier NewAnnotationModifier(this IProjectionsRepository repository)
        {
            // The source is always Native and the merge policy is always Deny; the caller cannot
            // choose either.
            return new AnnotationModifier(repository.AsBackend(), ChangesetDataSource.Native, MergeChangePolicy.Deny);
        }

        /// <summary>
        /// Forwards with a null second argument and the Deny merge policy.
        /// </summary>
        public static Guid Apply(this IProjectionsRepository repository, IEnumerable<INChange> changes, ChangesetDataSource source = ChangesetDataSource.Native, Guid? extensionId = null)
        {
            return repository.Apply(changes, null, source, MergeChangePolicy.Deny, extensionId);
        }

        public static T GetServerCommandProxy<T>(this IProjectionsRepository repository) where T : class
        {
            // A null processor name is passed. A new call service and marshaller are made on each
            // call, so proxies are not reused.
            return new Marshaller(new ServerCommandCallService<T>(repository, null)).Get<T>();
        }

        public static T GetServerCommandProxy<T>(this IProjectionsRepository repository, string processorName) where T : class
        {
            return new Marshaller(new ServerCommandCallService<T>(repository, processorName)).Get<T>();
        }
    }
}
