/*
 * Turns a search sort criterion into a comparer for node view models. Creation, modification and
 * deletion dates each get their own comparer, built with the criterion's direction. Attribute
 * sorting asks SortCriteriaConverter for a field name and comparer type and hands the work to the
 * task list's NextTaskSortingComparer. Any other source throws NotSupportedException naming it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Welletec.Pilot.Client.Images;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search.Sorting;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;
using Welletec.Pilot.VisualElements.Properties;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Win32;
using Lucene.Net.Search;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.SDK;
using DataClasses = Welletec.Pilot.DataClasses;
using Icons = Welletec.Pilot.Theme.Icons;
using Application = System.Windows.Application;
using Welletec.Pilot.Client.Controls;
using System.ComponentModel;
using Hardcodet.Wpf.TaskbarNotification;
using Welletec.Pilot.ClientCore.Search;
using Lucene.Net.Index;
using Lucene.Net.Documents;

namespace Welletec.Pilot.Client.Tools
{
    public static class SortCriteriaComparerConverter
    {
        /// <summary>
        /// The two delegates are passed on unevaluated to the attribute comparer, so people and
        /// user states are looked up there, not here; the date comparers do not receive them.
        /// </summary>
        public static IComparer<NodeViewModel> ToComparer(
            this SortCriterion criterion,
            Func<IReadOnlyDictionary<int, DataClasses.INPerson>> getPeopleByPositions,
            Func<IReadOnlyDictionary<Guid,INUserState>> getUserStates)
        {
            switch (criterion.SortFieldSource)
            {
                case SortFieldSource.Created:
                    return new NodeViewModelCreatedDateComparer(criterion.Ascending);
                case SortFieldSource.Modified:
                    return new NodeViewModelModifiedDateComparer(criterion.Ascending);
                case SortFieldSource.Deleted:
                    return new NodeViewModelDeletedDateComparer(criterion.Ascending);
                case SortFieldSource.Attribute:
                    var mapper = new LucineFieldNameMapper();
                    var sortDef = SortCriteriaConverter.ToSortDefinition(criterion);
                    // Ascending true becomes ListSortDirection.Ascending and false becomes
                    // Descending, the form SortStateS takes along with the field name.
                    var direction = criterion.Ascending
                                       ? System.ComponentModel.ListSortDirection.Ascending
                                       : System.ComponentModel.ListSortDirection.Descending;
                    var sortState = new SortStateS(sortDef.FieldName, direction);

                    // Besides the mapper and sort state, the comparer gets the sort definition's
                    // comparer type, a true flag and second resolution for dates.
                    return new TasksListBase.NextTaskSortingComparer(
                        mapper, 
                        sortState, 
                        getPeopleByPositions, 
                        getUserStates, 
                        sortDef.ComparerType, 
                        true,
                        DateResolution.SECOND);
                default:
                    throw new NotSupportedException(criterion.SortFieldSource.ToString());
            }
        }
    }
}
