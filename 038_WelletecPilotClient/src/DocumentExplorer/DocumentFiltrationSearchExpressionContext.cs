/*
 * Supplies the search-box grammar context for filtering documents: which types can be searched,
 * which preset items a token offers, and how a parsed expression becomes object filter criteria.
 * Searchable types are user types that carry files and whose configuration does not exclude them
 * from the "documents" search. State argument tokens get user state presets, and other tokens
 * defer to the base class. GetFilterCriteria links this context to list filtering. It reads only
 * whether certain token kinds are present, plus the ids held in state argument tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Tools.ObjectFilters;
using Welletec.Pilot.Client.Controls.Search;
using Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.DocumentFiltrationSearchExpression;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.DocumentFiltrationSearchExpression.Tokens;

namespace Welletec.Pilot.Client.DocumentExplorer
{
    public class DocumentFiltrationSearchExpressionContext : SearchExpressionContextBase
    {
        private InvariantCultureDocumentFiltrationSearchExpressionContext _invariantCultureDocumentFiltrationSearchExpressionContext;

        public DocumentFiltrationSearchExpressionContext(IContextWrapper context, IDialogService dialogService)
            : base(context, dialogService)
        { }

        protected override string TypesFilter => "documents";

        protected override IReadOnlyCollection<INType> GetSearchBrowsableTypes()
        {
            return _repository.GetTypes().Values
                .Where(IsUserType)
                .Where(x => x.HasFiles)
                .Where(x => !x.ParsedConfiguration().ExcludeFromSearch.Contains(TypesFilter))
                .ToList();
        }

        /// <summary>
        /// Created on first read and cached, so later reads return the same invariant-culture
        /// instance.
        /// </summary>
        public override ISearchExpressionContext InvariantCultureContext =>
            _invariantCultureDocumentFiltrationSearchExpressionContext
                ?? (
                    _invariantCultureDocumentFiltrationSearchExpressionContext =
                        new InvariantCultureDocumentFiltrationSearchExpressionContext(_context, _dialogService)
                );

        public override ISearchExpressionFactory SearchExpressionFactory => new DocumentFiltrationSearchExpressionFactory();

        public override IEnumerable<IPresetItem> GetPresetItems(IToken target)
        {
            if (target is DocumentFiltrationStateArgumentToken)
            {
                return GetUserStatePresetItems();
            }

            return base.GetPresetItems(target);
        }

        /// <summary>
        /// A no-filtration token overrides everything else and yields an empty list. Otherwise
        /// exactly one criterion is returned, even when no states were collected. Example: a
        /// must-not token, a state token and argument ids "x" and one valid GUID give one criterion
        /// holding that single GUID, with mustNot set to true.
        /// </summary>
        public IEnumerable<IObjectFilterCriterion> GetFilterCriteria(ISearchExpression expression)
        {
            var states = new List<Guid>();
            var mustNot = false;

            if (expression.Tokens.OfType<DocumentNoFiltrationToken>().Any())
            {
                return new List<IObjectFilterCriterion>();
            }

            if (expression.Tokens.OfType<DocumentFiltrationMustNotToken>().Any())
            {
                mustNot = true;
            }

            if (expression.Tokens.OfType<DocumentFiltrationStateToken>().Any())
            {
                // Argument ids are read only when a state token is present. Ids that do not parse
                // as GUIDs are dropped without error.
                foreach (var stateArgumentToken in expression.Tokens.OfType<DocumentFiltrationStateArgumentToken>())
                {
                    if (Guid.TryParse(stateArgumentToken.Id, out var id))
                    {
                        states.Add(id);
                    }
                }
            }

            return new List<IObjectFilterCriterion>
            {
                new DocumentFilterCriterion(_context, _dialogService.UiThreadDispatcher, states, mustNot)
            };
        }
    }
}
