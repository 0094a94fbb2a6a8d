/*
 * Turns a parsed document search expression into a search request, and supplies the search box
 * with preset values and follow-up token suggestions. GetSearchRequest picks an attributes
 * builder, a files builder or both from the search mode token. It then passes them through a fixed
 * run of Add* helpers: states, ID or types, attributes, phrases, snapshot reasons, level, people
 * and positions, dates and user states. Finally it builds each builder and packs the results into
 * one request. The files query is sent only when the client feature set matches exactly and the
 * connection listener reports online. The shared _context, _repository and _connectionListener
 * come from the base class.
 */
using Welletec.Pilot.Client.Controls.Search.Tokens;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System.Collections.Generic;
using System.Linq;
using System;
using Welletec.Pilot.VisualElements.Properties;
using static Welletec.Pilot.Client.Controls.Search.Tools.DatesRangeLimits;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.Controls.Search
{
    /// <summary>
    /// Document-search specialization of the base context; TypesFilter narrows it to "documents".
    /// </summary>
    public class SearchExpressionContext : SearchExpressionContextBase
    {
        /// <summary>
        /// Initialized once per instance, from the smart-folder factory.
        /// </summary>
        public override ISearchExpressionFactory SearchExpressionFactory { get; } =
            SmartFolderViewModel.GetSmartFolderExpressionFactory();

        public SearchExpressionContext(IContextWrapper context, IDialogService dialogService)
            : base(context, dialogService)
        {
        }

        /// <summary>
        /// Serves two purposes: it is the type filter given to the query builders, and it is the
        /// key checked against each type's ExcludeFromSearch list.
        /// </summary>
        protected override string TypesFilter => "documents";

        /// <summary>
        /// Each access creates a new context that shares this instance's context wrapper and dialog
        /// service.
        /// </summary>
        public override ISearchExpressionContext InvariantCultureContext => new InvariantCultureSearchExpressionContext(_context, _dialogService);

        /// <summary>
        /// Picks the preset list from the concrete argument token type; any other token gets the
        /// base class presets.
        /// </summary>
        public override IEnumerable<IPresetItem> GetPresetItems(IToken target)
        {
            if (target is SearchModeArgumentToken)
            {
                // Files-and-attributes is offered but explicitly marked as not the default.
                return new List<IPresetItem>
                {
                    new PresetItem(SearchPresetItemAliases.Attributes, Resources.SearchModeAttributesTokenAlias),
                    new PresetItem(SearchPresetItemAliases.Files, Resources.SearchModeFilesTokenAlias),
                    new PresetItem(SearchPresetItemAliases.FilesAndAttributes, Resources.SearchModeFilesAndAttributesTokenAlias, isDefault: false)
                };
            }

            if (target is SearchContextArgumentToken)
            {
                // Only the current-folder choice carries a hint.
                return new List<IPresetItem>
                {
                    new PresetItem(SearchContextItemAliases.EntireDatabase, Resources.SearchContextDatabase),
                    new PresetItem(SearchContextItemAliases.CurrentFolder, Resources.SearchContextFolder, hint: Resources.SearchContextDefaultHint)
                };
            }

            if (target is StateArgumentToken)
            {
                return new List<IPresetItem>
                {
                    new PresetItem("Frozen", Resources.StatePresetFrozen),
                    new PresetItem("InRecycleBin", Resources.StatePresetInRecycleBin),
                    new PresetItem("Alive", Resources.StatePresetNone)
                };
            }

            // Document-state presets are the user-defined states rather than a fixed list.
            if (target is DocumentStateArgumentToken)
            {
                return GetUserStatePresetItems();
            }

            return base.GetPresetItems(target);
        }

        /// <summary>
        /// Adds a search-mode suggestion after whitespace, and returns the same nextTokens list it
        /// was given after changing it.
        /// </summary>
        public override IList<IToken> ValidateNextTokens(
            ISearchExpression expression,
            IToken token,
            IList<IToken> nextTokens)
        {
            var availableFeatures = _context.GetClientFeatures();

            // Feature checks use exact equality, so a set such as Search|VFS|Persistent matches
            // neither branch; invariant-culture contexts skip the check entirely.
            if (availableFeatures == (ClientFeatures.Search | ClientFeatures.VFS)
                || availableFeatures == (ClientFeatures.Search | ClientFeatures.Persistent)
                || IsInvariantCulture)
            {
                var isWhitespace = token.GetType() == typeof(WhitespaceToken);

                if (isWhitespace)
                {
                    // An expression takes at most one search mode, so nothing is suggested once
                    // one is present.
                    var alreadyHasSearchMode = expression.Tokens.Any(x => x is SearchModeToken);

                    if (!alreadyHasSearchMode)
                    {
                        // The new token is built with the current online state.
                        nextTokens.Add(new SearchModeToken(_connectionListener.IsOnline));
                    }
                }
            }

            return nextTokens;
        }

        /// <summary>
        /// Candidate types are all user types plus "File" and "Project_folder". Union removes
        /// duplicates. Types whose parsed configuration excludes "documents" are then dropped.
        /// </summary>
        protected override IReadOnlyCollection<INType> GetSearchBrowsableTypes()
        {
            return _repository
                .GetTypes().Values.Where(IsUserType)
                .Union(new []
                {
                    _repository.GetType("File"),
                    _repository.GetType("Project_folder")
                })
                .Where(x => !x.ParsedConfiguration().ExcludeFromSearch.Contains(TypesFilter))
                .ToList();
        }

        /// <summary>
        /// Builds the request in a fixed order. Each helper receives the builder(s) by reference,
        /// so every added clause accumulates in the same builder before Build is called.
        /// </summary>
        public virtual ClientCore.Search.SearchRequest GetSearchRequest(ISearchExpression expression)
        {
            // With no search mode token, only the attributes target is searched.
            var target = GetSearchTargets(expression);

            // A null builder means that target is off; later steps either use ?. or check for
            // null, so their clauses are silently skipped.
            var attributesQueryBuilder = target.HasFlag(SearchTarget.Attributes)
                ? ClientCore.Search.QueryBuilderFactory.CreateEmptyQueryBuilder()
                : null;

            var filesQueryBuilder = target.HasFlag(SearchTarget.Files)
                ? ClientCore.Search.QueryBuilderFactory.CreateFilesQueryBuilder()
                : null;

            // The returned states are kept to decide later whether context search is allowed.
            var addedStates = AddObjectStatesQuery(expression, attributesQueryBuilder);

            // Type restrictions apply only when no ID search was added.
            if (!AddIdSearch(expression, attributesQueryBuilder))
            {
                AddTypesQuery(expression, attributesQueryBuilder, filesQueryBuilder);
            }

            // Filled by AddAttributesSearch with separate builders that become the joined queries.
            var queryBuilders = new List<IQueryBuilder>();

            AddAttributesSearch(expression, attributesQueryBuilder, queryBuilders);
            
            AddSearchPhrasesSearch(expression, attributesQueryBuilder, filesQueryBuilder);
            
            // Grouping by term occurrence means, for example, that two required reasons "a" and
            // "b" produce one ContainsAll("a","b") clause with each value escaped, not two
            // clauses.
            var snapshotReasons = expression.Tokens.OfType<SnapshotReasonArgumentToken>().GroupBy(x => x.Context.GetTermOccur());
            foreach (var group in snapshotReasons)
            {
                var reasons = group.Select(x => x.Value).ToList();
                if (reasons.Any() && attributesQueryBuilder != null)
                {
                    attributesQueryBuilder.Add(ClientCore.Search.ObjectFields.AllSnapshotsReason.ContainsAll(reasons.Select(r => EscapeStringValue(r)).ToArray()), group.Key);
                }
            }

            // Only the first level token is used; its occurrence comes from the token's own
            // context.
            var levelToken = expression.Tokens.OfType<LevelArgumentToken>().FirstOrDefault();
            if (levelToken != null)
            {
                if (levelToken.ParsedLevel != null && attributesQueryBuilder != null)
                {
                    // Like the snapshot-reason block, a files-only search has no attributes
                    // builder, so the level filter is dropped instead of added.
                    attributesQueryBuilder.Add(ClientCore.Search.ObjectFields.Level.Be(levelToken.ParsedLevel.Value), levelToken.Context.GetTermOccur());
                }

            }

            // Author, changed-by and deleted-by resolve tokens to person IDs, while
            // signature-awaiting and signed resolve them to positions.
            AddOrgUnitFieldSearch<AuthorArgumentTokenBase>(
                GetPersonsIds,
                (builder, personIds, occur) => builder.Add(ClientCore.Search.ObjectFields.CreatorId.BeAnyOf(personIds), occur),
                expression,
                attributesQueryBuilder);

            AddOrgUnitFieldSearch<ChangedByArgumentTokenBase>(
                GetPersonsIds,
                (builder, personIds, occur) => builder.Add(ClientCore.Search.ObjectFields.ModifiedBy.BeAnyOf(personIds), occur),
                expression,
                attributesQueryBuilder);

            AddOrgUnitFieldSearch<DeletedByArgumentTokenBase>(
                GetPersonsIds,
                (builder, personIds, occur) => builder.Add(ClientCore.Search.ObjectFields.StateChangedPersonId.BeAnyOf(personIds), occur),
                expression,
                attributesQueryBuilder);

            AddOrgUnitFieldSearch<SignatureAwaitingArgumentTokenBase>(
                GetPositions,
                (builder, personIds, occur) => builder.Add(ClientCore.Search.ObjectFields.SignatureAwaitingBy.BeAnyOf(personIds), occur),
                expression,
                attributesQueryBuilder);

            AddOrgUnitFieldSearch<SignedArgumentTokenBase>(
                GetPositions,
                (builder, personIds, occur) => builder.Add(ClientCore.Search.ObjectFields.SignedBy.BeAnyOf(personIds), occur),
                expression,
                attributesQueryBuilder);

            // Each date call selects tokens by the keyword token that is their group parent,
            // mapping the range's UTC bounds onto one object field for attributes and one file
            // field for files.
            AddDateSearch(token => token.Context[TokenBase.GroupParentKey].Value is CreatedKeywordToken,
                datesRange => ClientCore.Search.ObjectFields.CreatedDate.BeInRange(datesRange.FromUtc, datesRange.ToUtc),
                datesRange => ClientCore.Search.FileFields.CreatedDate.BeInRange(datesRange.FromUtc, datesRange.ToUtc),
                expression, attributesQueryBuilder, filesQueryBuilder);

            AddDateSearch(token => token.Context[TokenBase.GroupParentKey].Value is ChangedKeywordToken,
                datesRange => ClientCore.Search.ObjectFields.ModifiedDate.BeInRange(datesRange.FromUtc, datesRange.ToUtc),
                datesRange => ClientCore.Search.FileFields.CreatedDate.BeInRange(datesRange.FromUtc, datesRange.ToUtc),
                expression, attributesQueryBuilder, filesQueryBuilder);

            AddDateSearch(token => token.Context[TokenBase.GroupParentKey].Value is DeletedKeywordToken,
                datesRange => ClientCore.Search.ObjectFields.StateDate.BeInRange(datesRange.FromUtc, datesRange.ToUtc),
                datesRange => ClientCore.Search.FileFields.CreatedDate.BeInRange(datesRange.FromUtc, datesRange.ToUtc),
                expression, attributesQueryBuilder, filesQueryBuilder);

            AddDateSearch(token => token.Context[TokenBase.GroupParentKey].Value is SnapshotCreatedKeywordToken,
                datesRange => ClientCore.Search.ObjectFields.SnapshotsCreated.BeInRange(datesRange.FromUtc, datesRange.ToUtc),
                datesRange => ClientCore.Search.FileFields.CreatedDate.BeInRange(datesRange.FromUtc, datesRange.ToUtc),
                expression, attributesQueryBuilder, filesQueryBuilder);

            // User document states are added last, to the attributes builder only.
            AddUserStatesSearch(attributesQueryBuilder, expression);

            // Build yields a pair: Item1 becomes the attributes query and Item2 is passed through
            // as the request's fourth argument.
            var attributesTuple = attributesQueryBuilder?.Build();
            // A files-mode search still sends no files query when offline or when the feature set
            // does not match exactly.
            var filesQuery = (filesQueryBuilder != null
                && (_context.GetClientFeatures() == (ClientFeatures.Search | ClientFeatures.VFS) || _context.GetClientFeatures() == (ClientFeatures.Search | ClientFeatures.Persistent))
                && _connectionListener.IsOnline) ? filesQueryBuilder.ToString() : null;
            // Only the query part of each joined builder's result is kept.
            var joinedQueries = queryBuilders.Select(x => x.Build().Item1).ToList();

            var searchContext = expression.Tokens.FirstOrDefault(x => x is SearchContextArgumentToken) as SearchContextArgumentToken;
            // Context search is off if the states include the recycle bin, or if a search context
            // token says it is not a context search. With no such token it defaults to on.
            var allowContextSearch = AllowContextSearch(addedStates) && (searchContext?.IsContextSearch ?? true);

            var sortCriteria = GetSortCriteria(expression);
            return new ClientCore.Search.SearchRequest(attributesTuple?.Item1, filesQuery, joinedQueries, attributesTuple?.Item2, allowContextSearch, sortCriteria);
        }

        /// <summary>
        /// Explicit type tokens restrict both builders to the listed type IDs; without them, both
        /// fall back to the "documents" type filter.
        /// </summary>
        protected virtual void AddTypesQuery(ISearchExpression expression, IQueryBuilder attributesQueryBuilder, IQueryBuilder filesQueryBuilder)
        {
            var types = GetTypesFromExpression<TypeArgumentToken>(expression, out var hasTypeTokens).ToList();
            if (hasTypeTokens)
            {
                var typesIds = types.Select(t => t.Id).ToArray();

                attributesQueryBuilder?.Must(ClientCore.Search.ObjectFields.TypeId.BeAnyOf(typesIds));
                filesQueryBuilder?.Must(ClientCore.Search.ObjectFields.TypeId.BeAnyOf(typesIds));
            }
            else
            {
                attributesQueryBuilder?.WithTypeFilter(TypesFilter);
                filesQueryBuilder?.WithTypeFilter(TypesFilter);
            }
            if (hasTypeTokens)
            {
                if (types.All(t => !t.HasFiles))
                {
                    filesQueryBuilder = null;
                }
            }

        }

        /// <summary>
        /// "Me" tokens map to the current person's ID; other tokens keep their ID only if it parses
        /// as an int. For example, Me (current ID 7), "12" and "abc" give [7, 12].
        /// </summary>
        private int[] GetPersonsIds(IEnumerable<OrgUnitArgumentTokenBase> tokens)
        {
            return tokens
                .Select(x =>
                {
                    if (x.Kind == OrgUnitArgumentTokenKind.Me) return _repository.CurrentPerson().Id;
                    return int.TryParse(x.Id, out var val) ? (int?)val : null;
                })
                .Where(x => x.HasValue)
                .Select(x => x.Value)
                .ToArray();
        }

        /// <summary>
        /// Flattens the positions of each token through the single-token overload and removes
        /// duplicates.
        /// </summary>
        private int[] GetPositions(IEnumerable<OrgUnitArgumentTokenBase> tokens) =>
            tokens
                .SelectMany(GetPositions)
                .Distinct()
                .ToArray();

        /// <summary>
        /// The first search mode token decides the target; a missing token, or one whose
        /// SearchTarget is null, falls back to Attributes.
        /// </summary>
        private static SearchTarget GetSearchTargets(ISearchExpression expression)
        {
            return ((SearchModeArgumentToken)expression.Tokens.FirstOrDefault(x => x is SearchModeArgumentToken))?.SearchTarget 
                ?? SearchTarget.Attributes;
        }

        /// <summary>
        /// Context search is forbidden whenever the added states include the recycle bin.
        /// </summary>
        private static bool AllowContextSearch(ObjectState[] states)
        {
            return !states.Contains(ObjectState.InRecycleBin);
        }

    }
}
