/*
 * A concrete org-unit card control with no selector dialog. It gives the base
 * EmptyOrgUnitSelectorViewModelFactory and a null dialog owner, and builds a plain
 * OrgUnitsListViewModel from the card context and the attribute's parsed org-unit configuration.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls
{
    /// <summary>
    /// Card control that has no selector dialog. No child-dialog owner is passed, to it or to its
    /// list view model, so SetChildDialogOpen would throw NullReferenceException.
    /// </summary>
    public class XamlOrgUnitCardControlViewModel : BaseOrgUnitCardControlViewModel<OrgUnitsListViewModel>
    {
        public XamlOrgUnitCardControlViewModel(INAttribute attribute,
                                          IReadOnlyDictionary<string, DValue> initAttrsSource,
                                          INType type,
                                          object initValue,
                                          bool isReadOnly,
                                          InheritedAttributeInfo inheritedAttributeInfo,
                                          IObjectCardViewModelContext viewModelContext,
                                          IObjectCardAutoFill autoFill,
                                          IAttributeValueChangedNotifier attributeValueChangedNotifier,
                                          bool editMode)
            : base(attribute, initAttrsSource, type, initValue, isReadOnly, inheritedAttributeInfo, viewModelContext, autoFill, attributeValueChangedNotifier, null, new EmptyOrgUnitSelectorViewModelFactory(), editMode)
        {
        }

        /// <summary>
        /// Left empty, so nothing here turns list edits into a new attribute value; the value
        /// changes only through SetValue and SetValueSilently.
        /// </summary>
        protected override void OnExecutorCollectionItemsCollectionChanged(object sender, System.EventArgs e)
        {
        }

        protected override OrgUnitsListViewModel CreateItemsListViewModel()
        {
            // Called once, lazily, from the base ItemsListViewModel getter while the base
            // constructor runs, so only members the base has set, such as Attribute and
            // _viewModelContext, can be used here.
            return new OrgUnitsListViewModel(null, null, _viewModelContext, true, Attribute.ParsedConfiguration().OrgUnitAttributeConfiguration);
        }
    }
}
