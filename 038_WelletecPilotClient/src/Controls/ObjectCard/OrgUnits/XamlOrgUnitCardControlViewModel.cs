/*
 * Org-unit card view model whose list follows value writes but never writes back, so list changes
 * leave Value as it is. Unlike OrgUnitCardControlViewModel, its constructor neither applies the
 * read-only flag nor loads initValue. The list's title and obligatory flag are set only by the
 * base constructor.
 */
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Controls.ObjectCard.OrgUnits
{
    internal class XamlOrgUnitCardControlViewModel : BaseOrgUnitCardControlViewModel<OrgUnitsListViewModel>
    {
        public XamlOrgUnitCardControlViewModel(INAttribute attribute,
            IReadOnlyDictionary<string, DValue> initAttrsSource,
            INType type,
            object initValue,
            bool isReadOnly,
            IObjectCardViewModelContext viewModelContext,
            IObjectCardAutoComplete autoComplete,
            bool editMode)
            : base(attribute, initAttrsSource, type, initValue, isReadOnly, viewModelContext, autoComplete, editMode)
        {
        }

        /// <summary>
        /// With no body, edits in the list reach this view model only as events and never update
        /// Value.
        /// </summary>
        protected override void OnExecutorCollectionItemsCollectionChanged(object sender, EventArgs e)
        {
        }

        protected override OrgUnitsListViewModel CreateItemsListViewModel()
        {
            // A null collection makes the list own its collection, and allowShowingCurrentPerson
            // is true, as in OrgUnitCardControlViewModel but without setting the title and flag
            // here.
            return new OrgUnitsListViewModel(null, _viewModelContext, true, Attribute.ParsedConfiguration().OrgUnitAttributeConfiguration);
        }
    }
}
