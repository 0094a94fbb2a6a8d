/*
 * Turns a parsed task search expression into a query string for task search, and supplies the
 * suggestion items the search box shows for task-specific argument tokens. GetSearchRequest first
 * limits results to tasks in which one of the current person's positions, or a position in their
 * BossOf set, is the initiator, executor or auditor. It then adds one required clause for each
 * kind of token found in the expression. Person tokens are turned into position ids by
 * CollectPersonsPositions, while "me" tokens reuse the positions computed at the start. The
 * invariant-culture subclass only changes IsInvariantCulture and inherits everything else.
 */
using System;
using Welletec.Pilot.Client.Controls.Search;
using Welletec.Pilot.Client.Search;
using Welletec.Pilot.Common;
using Welletec.Pilot.Client.Tasks.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System.Linq;
using System.Collections.Generic;
using Welletec.Pilot.Client.Controls.Search.Tools;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.Client.Tasks
{
    /// <summary>
    /// Search context for tasks: it provides the task grammar factory, the task type list and the
    /// task query building on top of the shared base context.
    /// </summary>
    [Obsolete]
    public class TaskSearchExpressionContext : SearchExpressionContextBase
    {
        public TaskSearchExpressionContext(IContextWrapper context, IDialogService dialogService) : base(context, dialogService)
        {
            
        }

        /// <summary>
        /// One factory instance is created per context and kept for its lifetime.
        /// </summary>
        public override ISearchExpressionFactory SearchExpressionFactory { get; } = new NextTasksSearchExpressionFactory();

        protected override string TypesFilter => "tasks";

        /// <summary>
        /// Browsable types are the child types of the task root, copied into a list so the caller
        /// gets a fixed snapshot.
        /// </summary>
        protected override IReadOnlyCollection<INType> GetSearchBrowsableTypes()
        {
            return _context.TaskTypesService.TaskRootChildTypes.ToList();
        }

        /// <summary>
        /// Builds the query in a fixed sequence: a visibility restriction, then free-text, enum,
        /// person and date clauses, each added only when the expression holds matching tokens.
        /// </summary>
        public string GetSearchRequest(ISearchExpression expression)
        {
            var queryBuilder = QueryBuilderImpl.CreateTaskQueryBuilder(_context.GetRepository());

            var currentUser = _context.GetRepository().CurrentPerson();
            // Union removes duplicates, so a position that is both held and supervised appears
            // once in the array used by every "me" filter below.
            var currentUserPositions = currentUser.Positions.Union(currentUser.BossOf).ToArray();

            // Auditors are matched one Be clause per position id, unlike initiator and executor,
            // which take the whole array in one BeAnyOf.
            var currentUserFieldsSearch = currentUserPositions.Select(id => TaskFields.AuditorsPositionId.Be(id.ToString())).ToList();
            currentUserFieldsSearch.Add(TaskFields.InitiatorPositionId.BeAnyOf(currentUserPositions));
            currentUserFieldsSearch.Add(TaskFields.ExecutorPositionId.BeAnyOf(currentUserPositions));

            // MustAnyOf makes at least one of these involvement clauses required. For positions
            // {3, 8}, a task qualifies if 3 or 8 is an auditor, the initiator or the executor.
            queryBuilder.MustAnyOf(currentUserFieldsSearch.ToArray());

            // Unquoted phrases are escaped as keywords and quoted ones as whole phrases, then
            // merged into one list.
            var titleSearchPhrases = expression.Tokens.OfType<SearchPhraseToken>().Select(x => SearchExpressionBase.EscapeKeyword(x.Value)).ToList();
            titleSearchPhrases.AddRange(expression.Tokens.OfType<QuotedSearchPhraseToken>().Select(x => SearchExpressionBase.EscapeSearchPhrase(x.Value)));

            // The text clause is skipped when there are no phrases, so an expression made only of
            // filters adds no text condition.
            if (titleSearchPhrases.Any())
                queryBuilder.Must(ObjectFields.AllText.ContainsAll(titleSearchPhrases.ToArray()));

            // State and kind tokens become BeAnyOf clauses over the enum values they name.
            AddEnumFieldSearch<TaskStateArgumentToken, State>(states => TaskFields.State.BeAnyOf(states), expression, queryBuilder);
            AddEnumFieldSearch<TaskKindArgumentToken, TaskKind>(kinds => TaskFields.Kind.BeAnyOf(kinds), expression, queryBuilder);

            // "Me" tokens ignore their own argument and always use the current user's position
            // array.
            AddIntFieldSearch<TaskInitiatorMeArgumentToken>(p => currentUserPositions,
                (builder, unitIds, occur) => builder.Must(TaskFields.InitiatorPositionId.BeAnyOf(unitIds)), expression, queryBuilder);

            // Named-person tokens carry person ids, which CollectPersonsPositions maps to the
            // positions those people hold.
            AddIntFieldSearch<TaskInitiatorArgumentToken>(CollectPersonsPositions,
               (builder, unitIds, occur) => builder.Must(TaskFields.InitiatorPositionId.BeAnyOf(unitIds)), expression, queryBuilder);

            AddIntFieldSearch<TaskExecutorMeArgumentToken>(p => currentUserPositions,
                (builder, unitIds, occur) => builder.Must(TaskFields.ExecutorPositionId.BeAnyOf(unitIds)), expression, queryBuilder);

            AddIntFieldSearch<TaskExecutorArgumentToken>(CollectPersonsPositions,
               (builder, unitIds, occur) => builder.Must(TaskFields.ExecutorPositionId.BeAnyOf(unitIds)), expression, queryBuilder);


            // Auditor filters use MustAnyOf over separate Be clauses, so matching any single
            // listed position is enough.
            AddIntFieldSearch<TaskAuditorMeArgumentToken>(p => currentUserPositions,
                (builder, unitIds, occur) => builder.MustAnyOf(unitIds.Select(uid => TaskFields.AuditorsPositionId.Be(uid.ToString())).ToArray()), expression, queryBuilder);

            AddIntFieldSearch<TaskAuditorArgumentToken>(CollectPersonsPositions,
                (builder, unitIds, occur) => builder.MustAnyOf(unitIds.Select(uid => TaskFields.AuditorsPositionId.Be(uid.ToString())).ToArray()), expression, queryBuilder);


            // Each date search picks its tokens by the keyword token that is their group parent,
            // so the same date syntax maps to assignment, start, completion or deadline dates.
            AddDateSearch(token => (token.Context[TokenBase.GroupParentKey].Value is TaskIssuedKeywordToken),
                datesRange => TaskFields.DateOfAssignment.BeInRange(datesRange.FromUtc, datesRange.ToUtc),
                datesRange => null, expression, queryBuilder);

            AddDateSearch(token => (token.Context[TokenBase.GroupParentKey].Value is TaskStartedKeywordToken),
                datesRange => TaskFields.DateOfStart.BeInRange(datesRange.FromUtc, datesRange.ToUtc),
                datesRange => null, expression, queryBuilder);

            AddDateSearch(token => (token.Context[TokenBase.GroupParentKey].Value is TaskCompletedKeywordToken),
                datesRange => TaskFields.DateOfCompletion.BeInRange(datesRange.FromUtc, datesRange.ToUtc),
                datesRange => null, expression, queryBuilder);

            AddDateSearch(token => (token.Context[TokenBase.GroupParentKey].Value is TaskDeadlineKeywordToken),
                datesRange => TaskFields.DeadlineDate.BeInRange(datesRange.FromUtc, datesRange.ToUtc),
                datesRange => null, expression, queryBuilder);

            // The builder's string form is the request sent to search.
            return queryBuilder.ToString();
        }
        
        /// <summary>
        /// Collects the distinct positions of the given people. For person 5 with positions {10,
        /// 11} and person 7 with {11}, the result is {10, 11}.
        /// </summary>
        private int[] CollectPersonsPositions(int[] personIds)
        {
            var persons = _context.GetRepository().GetPeople();
            // A HashSet drops positions shared by several people or repeated through duplicate
            // person ids.
            var positions = new HashSet<int>();
            foreach (var personId in personIds)
            {
                foreach (var positionId in persons[personId].Positions)
                {
                    positions.Add(positionId);
                }
            }
            return positions.ToArray();
        }

        /// <summary>
        /// Chooses suggestions by the type of the token being completed; any other token falls
        /// through to the base context.
        /// </summary>
        public override IEnumerable<IPresetItem> GetPresetItems(IToken target)
        {
            // Every "me" token offers one preset item: the localized "me" alias with its hint.
            if (target is TaskInitiatorMeArgumentToken || target is TaskExecutorMeArgumentToken || target is TaskAuditorMeArgumentToken)
                return new List<IPresetItem> 
                {
                    new PresetItem(SearchTokenAliases.OrgUnitMeTokenAlias,
                        VisualElements.Properties.Resources.OrgUnitMeTokenAlias,
                        VisualElements.Properties.Resources.AttributeMeTokenHint)
                };

            // Person tokens list people whose display names are unique, using the person id as the
            // value; deleted people stay in the list but are marked with a deleted hint, and items
            // with an empty display value are dropped.
            if (target is TaskInitiatorArgumentToken || target is TaskExecutorArgumentToken || target is TaskAuditorArgumentToken)
                return GetPersonsWithUniqueDisplayNames()
                .Select(x=> new PresetItem(x.Value.Id.ToString(),x.Key, x.Value.IsDeleted ? LocalizationResources.DeletedPerson : null, null, true, x.Value.IsDeleted))
                .Where(x => !string.IsNullOrEmpty(x.DisplayValue));

            // Five task states are offered, each keyed by its enum name and shown with a
            // lower-cased representation string.
            if (target is TaskStateArgumentToken)
                return new List<IPresetItem> 
                { 
                    new PresetItem(State.Assigned.ToString(), State.Assigned.ToRepresentationString().ToLower()),
                    new PresetItem(State.InProgress.ToString(), State.InProgress.ToRepresentationString().ToLower()),
                    new PresetItem(State.Revoked.ToString(), State.Revoked.ToRepresentationString().ToLower()),
                    new PresetItem(State.Completed.ToString(), State.Completed.ToRepresentationString().ToLower()),
                    new PresetItem(State.OnValidation.ToString(), State.OnValidation.ToRepresentationString().ToLower())
                };

            // Three task kinds are offered, keyed by enum name and shown with lower-cased
            // localized labels.
            if (target is TaskKindArgumentToken)
                return new List<IPresetItem> 
                { 
                    new PresetItem(TaskKind.Task.ToString(), LocalizationResources.TaskTypeTask.ToLower()), 
                    new PresetItem(TaskKind.Agreement.ToString(), LocalizationResources.TaskTypeAgreement.ToLower()), 
                    new PresetItem(TaskKind.Acquaintance.ToString(), LocalizationResources.TaskTypeAcquaintance.ToLower()) 
                };

            return base.GetPresetItems(target);
        }

        /// <summary>
        /// Returns the invariant-culture variant of this context.
        /// </summary>
        public override ISearchExpressionContext InvariantCultureContext 
            => new InvariantCultureTaskSearchExpressionContext(_context, _dialogService);
    }

    /// <summary>
    /// The same task context with IsInvariantCulture set to true; query building and presets are
    /// inherited unchanged.
    /// </summary>
    [Obsolete]
    public class InvariantCultureTaskSearchExpressionContext : TaskSearchExpressionContext
    {
        public InvariantCultureTaskSearchExpressionContext(IContextWrapper context, IDialogService dialogService) : base(context, dialogService)
        {   
        }
        
        public override bool IsInvariantCulture => true;
    }
}
