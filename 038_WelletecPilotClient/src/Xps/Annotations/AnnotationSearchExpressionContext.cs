/*
 * Provides search over a document's annotations. It limits the searchable types to user types in
 * the type tree under the annotations-folder type. It offers two version presets for the
 * search-context token. It turns a parsed expression into a query string for one document.
 * GetSearchBrowsableTypes feeds the base class's type handling. GetSearchRequest applies
 * base-class helpers in a fixed order to a single query builder, so every condition lands in the
 * same query.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Controls.Search;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression.Tokens;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.Client.Xps.Annotations
{
    public class AnnotationSearchExpressionContext : SearchExpressionContextBase
    {
        public AnnotationSearchExpressionContext(
            IContextWrapper context,
            IDialogService dialogService)
            : base(context, dialogService)
        {
        }


        /// <summary>
        /// One factory instance is created per context and reused for every expression.
        /// </summary>
        public override ISearchExpressionFactory SearchExpressionFactory { get; } = new AnnotationSearchExpressionFactory();

        /// <summary>
        /// Used in ExcludeFromSearch checks. A type whose parsed configuration lists "annotations"
        /// there is left out of the browsable set.
        /// </summary>
        protected override string TypesFilter => "annotations";

        /// <summary>
        /// Each read creates a new invariant-culture context that shares this context's wrapper and
        /// dialog service.
        /// </summary>
        public override ISearchExpressionContext InvariantCultureContext => new InvariantAnnotationSearchExpressionContext(_context, _dialogService);

        public override IEnumerable<IPresetItem> GetPresetItems(IToken target)
        {
            // Only the search-context argument token gets the two version presets. Every other
            // token falls back to the base class's presets.
            if (target is AnnotationSearchContextArgumentToken)
            {
                return new List<IPresetItem>
                {
                    new PresetItem(SearchContextItemAliases.AllVersions, Resources.AnnotationSearchContextAllVersions),
                    new PresetItem(SearchContextItemAliases.CurrentVersion,
                        Resources.AnnotationSearchContextCurrentVersion, hint: Resources.SearchContextDefaultHint)
                };
            }

            return base.GetPresetItems(target);
        }

        protected override IReadOnlyCollection<INType> GetSearchBrowsableTypes()
        {
            var searchTypes = new HashSet<INType>();
            // Visited ids are kept apart from the results, so a type that is walked but not added
            // is still never walked again. This stops cycles or shared children in the type graph
            // from recursing without end.
            var visitedTypes = new HashSet<int>();

            var remarksFolderType = _repository.GetType("doc_remarksFolder");
            GetSearchTypesRecursively(_repository, remarksFolderType, searchTypes, visitedTypes);

            return searchTypes.ToList();
        }

        private void GetSearchTypesRecursively(IProjectionsRepository repository, INType type, ISet<INType> searchTypes, HashSet<int> visitedTypes)
        {
            // HashSet.Add returns false for an id already seen, which ends this branch.
            if (!visitedTypes.Add(type.Id))
                return;

            // A non-user type is not added, but its children are still walked.
            if (IsUserType(type) && !type.ParsedConfiguration().ExcludeFromSearch.Contains(TypesFilter))
                searchTypes.Add(type);

            foreach (var t in repository.GetTypes(type.Children))
            {
                GetSearchTypesRecursively(repository, t, searchTypes, visitedTypes);
            }
        }

        public string GetSearchRequest(ISearchExpression expression, INObject document, DateTime version)
        {
            var qb = QueryBuilderFactory.CreateEmptyQueryBuilder();

            var filters = new List<IQueryBuilder>();

            qb.Must(ObjectFields.Context.Be(document.Id));

            // The discarded out value is not needed here. Only the selected annotation types
            // restrict TypeId.
            var types = GetTypesFromExpression<AnnotationTypeArgumentToken>(expression, out _);
            qb.Must(ObjectFields.TypeId.BeAnyOf(types.Select(x => x.Id).ToArray()));

            AddIdSearch(expression, qb);

            AddAttributesSearch(expression, qb, filters);

            var token = expression.Tokens.OfType<AnnotationSearchContextArgumentToken>().FirstOrDefault();
            // When there is no context token, or the token asks for the current version, results
            // are limited to annotations whose markups_version matches the version's ticks as a
            // string. So the current version is the default scope.
            if (token == null || token.IsCurrentVersionSearch)
            {
                var attribute = AttributeFields.String("markups_version");
                qb.Add(attribute.Be(version.Ticks.ToString()));
            }

            AddSearchPhrasesSearch(expression, qb);

            return qb.ToString();
        }
    }
}
