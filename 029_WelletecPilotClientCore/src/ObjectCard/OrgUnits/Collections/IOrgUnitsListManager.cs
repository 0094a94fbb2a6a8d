/*
 * Declares a manager for one list of org-unit items, identified by a Guid and possibly read-only.
 * It exposes the commands, autocomplete strategy, input hint and layout numbers a view can bind
 * to. Items are added by position id and read back as IOrgUnitItem.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.Theme.Controls.SearchBox.SearchEditStrategy;
using Welletec.Pilot.Theme.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections
{
    public interface IOrgUnitsListManager
    {
        Guid Id { get; }
        bool IsReadonly { get; }
        IRaiseCanExecuteChangedCommand ShowOrgUnitItemsListCommand { get; }
        IRaiseCanExecuteChangedCommand RemoveOrgUnitItemCommand { get; }
        DelegateCommand<int?> ShowUserDetailsCommand { get; }
        IAutocompleteStrategy OrgUnitItemAutocompleteStrategy { get; }
        string NewOrgUnitItemInputHint { get; }
        int ItemLinesCount { get; }
        int ItemWidthPoints { get; }
        IEnumerable<IOrgUnitItem> OrgUnitItems { get; }

        /// <summary>
        /// Returns the concrete OrgUnitItemBase class, while OrgUnitItems enumerates the
        /// IOrgUnitItem interface instead.
        /// </summary>
        OrgUnitItemBase AddOrgUnitItem(int positionId, bool fillFromPreviousItem);
        void Invalidate();
    }
}
