/*
 * Processes one change event by running automation definitions in passes until a pass changes
 * nothing. Each pass asks the analyzer for trigger groups, runs the activities of every compliant
 * definition stored under each trigger's name against a new modifier registered on the backend,
 * and turns that modifier's changes into the next pass's event arguments. Definitions come from
 * the snapshot built out of the non-paused automation configs whose trigger type includes this
 * handler's type, grouped by definition name. Metadata changes and extension-activity updates
 * rebuild the snapshot and publish it with a volatile write, while a running call keeps the
 * snapshot it read at its start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using log4net;
using Newtonsoft.Json;
using IAutomationEventContext = Welletec.Pilot.AutomationScripts.IAutomationEventContext;

namespace Welletec.Pilot.Automation
{
    /// <summary>
    /// Runs matching automation definitions in repeated passes until a pass makes no changes. It
    /// keeps an immutable snapshot of definitions that is swapped whenever the metadata is not older.
    /// </summary>
    public class AutomationEventHandler : IAutomationEventHandler, IMetadataChangedListener
    {
        /// <summary>
        /// The counter is checked before it is incremented, so passes run while it is at most 50.
        /// That allows 51 passes, and if the 51st still makes changes, the next loop start throws.
        /// </summary>
        private const int MAX_ITERATIONS = 50;

        private static readonly ILog CommonLogger = LogManager.GetLogger(typeof(AutomationEventHandler));

        /// <summary>
        /// Pairs the metadata with the definitions built from it, so both are replaced together by
        /// one reference swap. Keys are definition names; HandleAsync looks them up by trigger name
        /// with the default case-sensitive comparer.
        /// </summary>
        public class DefinitionsSnapshot
        {
            public DefinitionsSnapshot(CachedMetadata metadata, IReadOnlyDictionary<string, IReadOnlyList<Welletec.Pilot.AutomationScripts.AutomationDefinition>> definitions)
            {
                Metadata = metadata;
                Definitions = definitions;
            }

            public CachedMetadata Metadata { get; }

            public IReadOnlyDictionary<string, IReadOnlyList<Welletec.Pilot.AutomationScripts.AutomationDefinition>> Definitions { get; }
        }

        private readonly IAutomationLogger _logger;
        private readonly IAutomationServiceProvider _automationServiceProvider;
        private readonly IAutomationEventAnalyzer _analyzer;
        private readonly TriggerType _triggerType;
        /// <summary>
        /// Called once per pass, so each pass gets its own modifier, and AnyChanges reports only
        /// that pass.
        /// </summary>
        private readonly Func<IModifierBackend, IModifierBase> _modifierFactory;

        /// <summary>
        /// Read and written only through Volatile and replaced as a whole object. It stays null
        /// until metadata that is not null arrives.
        /// </summary>
        private DefinitionsSnapshot _snapshot;

        /// <summary>
        /// The handler subscribes to activity updates before the first build. If the metadata is
        /// null, no snapshot is made, and HandleAsync throws until OnMetadataChanged supplies
        /// metadata.
        /// </summary>
        public AutomationEventHandler(
            IAutomationServiceProvider automationServiceProvider,
            IAutomationEventAnalyzer analyzer,
            INMetadata metadata,
            TriggerType triggerType,
            Func<IModifierBackend, IModifierBase> modifierFactory)
        {
            _automationServiceProvider = automationServiceProvider;
            _analyzer = analyzer;
            _triggerType = triggerType;
            _modifierFactory = modifierFactory;
            _logger = _automationServiceProvider.GetService<IAutomationLogger>();
            var extensionsActivityService = _automationServiceProvider.GetService<IExtensionsActivityService>();
            extensionsActivityService.AutomationActivitiesUpdated += ExternalActivityTypesUpdated;
            UpdateSnapshot(metadata);
        }

        /// <summary>
        /// Запустить обработку автоматизаций
        /// </summary>
        /// <param name="identity">Id вызывающего </param>
        /// <param name="args">аргументы события</param>
        /// <param name="backend">источник данных</param>
        public async Task<AutomationResult> HandleAsync(Guid identity, AutomationEventArgs args, IChangesProvidingBackend backend, IProvideChanges notAppliedChanges)
        {
            // Read once, so every pass of this call uses the same definitions and metadata even if
            // a rebuild runs meanwhile.
            var snapshot = Volatile.Read(ref _snapshot);
            if (snapshot == null)
                throw new InvalidOperationException("DefinitionsSnapshot is null");
            if (notAppliedChanges != null)
                backend.Register(notAppliedChanges);

            var stopwatch = Stopwatch.StartNew();
            var anyAutomationDone = false;
            int iterations = 0;
            while (true)
            {
                if (iterations > MAX_ITERATIONS)
                    throw new InvalidOperationException("Max automation iterations count exceeded");
                // The first pass analyzes the caller's event. Later passes analyze the changeset
                // that the previous pass produced.
                var triggerGroups = _analyzer.Analyze(args, backend, snapshot.Definitions, identity);
                var modifier = _modifierFactory(backend);
                backend.Register(modifier);
                foreach (var triggersGroup in triggerGroups)
                {
                    foreach (var trigger in triggersGroup.Triggers)
                    {
                        // Triggers with no definitions under their name are skipped silently.
                        if (snapshot.Definitions.TryGetValue(trigger.TriggerName, out var definitionsByName))
                        {
                            foreach (var definition in definitionsByName)
                            {
                                _logger.Info(() => AutomationLoggerMessages.GetStartedLogMessage(definition));
                                // A definition that fails its compliance check is skipped. Any
                                // errors it collected during the check are logged first.
                                if (!trigger.CheckCompliance(definition, snapshot.Metadata, _logger))
                                {
                                    if (definition.Errors.Count > 0)
                                        _logger.Error(() => AutomationLoggerMessages.GetParamsErrors(definition));
                                    continue;
                                }

                                // Definitions are awaited one by one in list order, and all of
                                // them in a pass share the same modifier.
                                await ExecuteActivitiesAsync(identity, modifier, backend, definition, trigger.Context, snapshot.Metadata).ConfigureAwait(false);
                                _logger.Info(() => AutomationLoggerMessages.GetEndedLogMessage(definition));
                            }
                        }
                    }
                }

                // If the first pass makes no changes, the loop ends with anyAutomationDone still
                // false.
                if (!modifier.AnyChanges())
                    break;

                anyAutomationDone = true;
                var changes = modifier.Changes.Values.ToList();
                args = new ChangesetAutomationEventArgs(changes, identity);
                iterations++;
            }

            // This path returns a new no-change result equal in content to AutomationResult.Empty,
            // and it skips the timing log.
            if (!anyAutomationDone)
            {
                return new AutomationResult(Array.Empty<DChange>(), false);
            }

            // The result takes every change the backend exposes, not only the changes from the
            // last pass.
            var resultChanges = backend.Changes.Select(x => x.Value.Dto).ToList();

            var elapsed = stopwatch.Elapsed;
            // Only runs that took longer than five seconds are logged.
            if (elapsed > TimeSpan.FromSeconds(5))
            {
                CommonLogger.Info($"Automations processing for changeset {identity} took {elapsed} and resulted in {resultChanges.Count} changes");
            }

            return new AutomationResult(resultChanges, true);
        }

        /// <summary>
        /// Runs the definition's activities in order. A missing source type, a source type that
        /// does not match, or a cancellation skips only the current activity. Any other failure
        /// stops the whole call.
        /// </summary>
        private async Task ExecuteActivitiesAsync(
            Guid identity,
            IModifierBase modifier,
            IModifierBackend backend,
            IAutomationDefinition definition,
            IAutomationEventContext context,
            CachedMetadata metadata)
        {
            foreach (var automationActivity in definition.Activities)
            {
                _logger.Info(() => AutomationLoggerMessages.GetStartedLogMessage(automationActivity));

                // The source type is looked up for each activity. An id unknown to the cached
                // metadata makes GetType return null, and the activity is skipped.
                var sourceType = metadata.GetType(context.Source.TypeId);
                if (sourceType == null)
                {
                    _logger.Info(() => AutomationLoggerMessages.NotMetCondition(nameof(automationActivity.SourceTypes), AutomationLoggerConstants.NotNull, AutomationLoggerConstants.Null));
                    continue;
                }

                // An empty SourceTypes list accepts every type. Otherwise the names match
                // case-insensitively, so an entry "document" matches a type named "Document".
                if (!automationActivity.SourceTypes.Any() ||
                    automationActivity.SourceTypes.Any(s => s.Equals(sourceType.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    var stopwatch = Stopwatch.StartNew();
                    try
                    {
                        await automationActivity.RunAsync(modifier, backend, context, _automationServiceProvider, _triggerType).ConfigureAwait(false);
                    }
                    catch (AutomationCanceledException)
                    {
                        _logger.Error(() => AutomationLoggerMessages.GetErrorMessage(automationActivity, "Activity was canceled"));
                        continue;
                    }
                    catch (AutomationException exception)
                    {
                        _logger.Error(() => AutomationLoggerMessages.GetErrorMessage(automationActivity, exception.Message));
                        throw;
                    }
                    catch (ActivityException exception)
                    {
                        _logger.Error(() => AutomationLoggerMessages.GetErrorMessage(automationActivity, exception.Message));
                        throw new ChangeObjectException(exception.Message, exception.ObjectId, identity, ChangeObjectErrorKind.OtherError) { CustomMessage = exception.Message };
                    }
                    catch (Exception exception)
                    {
                        _logger.Error(() => AutomationLoggerMessages.GetErrorMessage(automationActivity, exception.Message));
                        throw;
                    }
                    finally
                    {
                        // This block also runs when the activity threw or was canceled, so the
                        // slow-run log and the parameter errors are still written.
                        var elapsed = stopwatch.Elapsed;
                        if (elapsed > TimeSpan.FromSeconds(5))
                        {
                            CommonLogger.Info($"Activity {automationActivity.Name} processing for changeset {identity} took {elapsed}");
                        }

                        if (automationActivity.Errors.Count > 0)
                        {
                            _logger.Error(() => AutomationLoggerMessages.GetParamsErrors(automationActivity));
                        }
                    }
                }
                else
                {
                    _logger.Info(() => AutomationLoggerMessages.NotMetCondition(nameof(automationActivity.SourceTypes), sourceType.Name, automationActivity.SourceTypes));
                }
            }
        }

        public void OnMetadataChanged(INMetadata metadata)
        {
            UpdateSnapshot(metadata);
        }

        /// <summary>
        /// Extension activities changed, so the definitions are rebuilt from the current metadata.
        /// UpdateSnapshot takes the equal version, so this call makes a new snapshot.
        /// </summary>
        private void ExternalActivityTypesUpdated(object sender, EventArgs e)
        {
            // Before the first snapshot exists there is no metadata to rebuild from, so the update
            // is ignored.
            var snapshot = Volatile.Read(ref _snapshot);
            if (snapshot != null)
                UpdateSnapshot(snapshot.Metadata.Metadata);
        }

        /// <summary>
        /// A null argument leaves the current snapshot in place. A version equal to the current one
        /// still triggers a rebuild.
        /// </summary>
        private void UpdateSnapshot(INMetadata metadata)
        {
            if (metadata == null)
                return;

            var snapshot = Volatile.Read(ref _snapshot);
            // Skips older versions, so a stale metadata event cannot roll back the
            // definitions.
            if (snapshot != null && snapshot.Metadata.Metadata.Version > metadata.Version)
                return;

            // The snapshot is fully built, and the registry initialized, before it is published,
            // so readers never see a half-built snapshot.
            var newSnapshot = RebuildSnapshot(metadata, _automationServiceProvider, _triggerType, _logger);
            Volatile.Write(ref _snapshot, newSnapshot);
            CommonLogger.Info($"Updating automation configuration with metadata version {metadata.Version}");
        }

        /// <summary>
        /// Activity types are the concrete classes in IAutomationActivity's assembly that implement
        /// it, plus any external types, minus duplicates. They and the SDK activities feed the
        /// converter that deserializes each script.
        /// </summary>
        private static DefinitionsSnapshot RebuildSnapshot(INMetadata metadata, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType, IAutomationLogger logger)
        {
            var extensionActivityService = automationServiceProvider.GetService<IExternalActivityTypeService>();
            var convertSubtypesOfType = typeof(IAutomationActivity);
            var activityTypesFromExecutingAssembly = Assembly.GetAssembly(convertSubtypesOfType).GetTypes();
            var activityTypes = activityTypesFromExecutingAssembly
                .Where(myType => myType.IsClass && !myType.IsAbstract && myType.Name != convertSubtypesOfType.Name && convertSubtypesOfType.IsAssignableFrom(myType))
                .Union(extensionActivityService.ExternalActivityTypes ?? Array.Empty<Type>())
                .ToArray();
            var extensionsActivityService = automationServiceProvider.GetService<IExtensionsActivityService>();
            var tempModel = new AutomationScriptConverter(activityTypes, extensionsActivityService.AutomationActivities, logger);
            var automationActivities = new List<IAutomationActivity>();
            var definitionsByTriggerName = new Dictionary<string, List<Welletec.Pilot.AutomationScripts.AutomationDefinition>>();

            if (metadata.AutomationConfig != null)
            {
                // Paused scripts are left out entirely, so their definitions never enter the
                // snapshot.
                foreach (var jsonAutomationScript in metadata.AutomationConfig.Where(s => !s.IsPaused))
                {
                    // Scripts that deserialize to null are skipped without stopping the rebuild.
                    var definitions = tempModel.DeserializeDefinitions(jsonAutomationScript.Triggers, Formatting.Indented);
                    if (definitions is null)
                    {
                        continue;
                    }

                    // HasFlag keeps a definition whose TriggerType includes every bit of this
                    // handler's trigger type, and null entries are dropped.
                    foreach (var deserializedModel in definitions.Where(x => x != null && x.TriggerType.HasFlag(triggerType)))
                    {
                        // Definitions with the same name from different scripts share one list, in
                        // config order.
                        if (!definitionsByTriggerName.TryGetValue(deserializedModel.Name, out var definitionsByName))
                        {
                            definitionsByName = new List<Welletec.Pilot.AutomationScripts.AutomationDefinition>();
                            definitionsByTriggerName[deserializedModel.Name] = definitionsByName;
                        }

                        definitionsByName.Add(deserializedModel.WithScriptName(jsonAutomationScript.Name));
                        automationActivities.AddRange(definitionsByName.SelectMany(x => x.Activities));
                    }
                }
            }

            // The result is never null here, because UpdateSnapshot returns early on null
            // metadata.
            var cachedMetadata = CachedMetadata.AsCached(metadata);
            // Only the outer dictionary is new. The lists inside are the ones built above, now
            // exposed as read-only.
            var definitionsSnapshot = definitionsByTriggerName.ToDictionary(x => x.Key, x => (IReadOnlyList<Welletec.Pilot.AutomationScripts.AutomationDefinition>)x.Value);

            var activityRegistryService = automationServiceProvider.GetService<IActivityRegistryService>();
            // The registry receives the activities gathered in this rebuild before the new
            // snapshot is published.
            activityRegistryService.Init(automationActivities);

            return new DefinitionsSnapshot(cachedMetadata, definitionsSnapshot);
        }
    }
}
