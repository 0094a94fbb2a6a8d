/*
 * Attached ViewModel property that fills a ComboBox with organisation positions, grouped by the
 * titles of the units above them. On Loaded it walks the organisation tree down from unit 0 and
 * keeps only non-deleted units, in OrgUnitComparer order. Each position that is neither canceled
 * nor deleted becomes a row named after its occupant or, failing that, its own title. Every other
 * kind of unit is descended into as a group level.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook
{
    public class ReferenceBookComboBoxOrgUnitBehavior
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.RegisterAttached(
                "ViewModel",
                typeof(CardControlViewModel),
                typeof(ReferenceBookComboBoxOrgUnitBehavior),
                new PropertyMetadata(null, OnViewModelChanged));

        /// <summary>
        /// Wraps OrgUnitComparer.Compare as a Comparer so that OrderBy can use it; it is built once
        /// and shared by every call.
        /// </summary>
        private static readonly Comparer<INOrganisationUnit> Comparer =
            Comparer<INOrganisationUnit>.Create((x, y) =>
                OrgUnitComparer.Compare(x, y));

        public static CardControlViewModel GetViewModel(DependencyObject obj)
        {
            return (CardControlViewModel)obj.GetValue(ViewModelProperty);
        }

        public static void SetViewModel(DependencyObject obj, CardControlViewModel value)
        {
            obj.SetValue(ViewModelProperty, value);
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = d as ComboBox;
            if (comboBox == null)
                throw new System.NotSupportedException();

            if (e.NewValue == null)
                return;

            var viewModel = (CardControlViewModel)e.NewValue;
            comboBox.Loaded += (o, a) =>
            {
                // The view is rebuilt from the repository on each Loaded event, so it reflects the
                // organisation as it stands when the box is shown.
                comboBox.ItemsSource = GetCollectionView(viewModel.Repository);
                comboBox.SetBinding(ComboBox.TextProperty, new Binding("Value") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                // The selected value is the row's Title, the same string that is shown in the
                // list.
                comboBox.SelectedValuePath = "Title";
                comboBox.IsTextSearchCaseSensitive = false;
            };
        }

        private static IEnumerable GetCollectionView(IProjectionsRepository repository)
        {
            var result = new List<ReferenceBookOrgUnitItem>();
            // Unit 0 serves as the root: only its descendants are listed, never the root itself.
            var root = repository.GetOrganisationUnit(0);
            BuildReferenceBookItems(repository, GetSortedChildren(root, repository), result, new string[0]);

            if (!result.Any())
                return null;

            var view = new ListCollectionView(result);
            var max = result.Max(x => x.Categories.Count);

            for (var i = 0; i < max; ++i)
            {
                view.GroupDescriptions.Add(new PropertyGroupDescription($"Categories[{i}]"));
            }

            return view;
        }

        private static IEnumerable<INOrganisationUnit> GetSortedChildren(
            INOrganisationUnit unit, 
            IProjectionsRepository repository)
        {
            // Deferred: children are looked up, filtered and sorted only when
            // BuildReferenceBookItems enumerates them.
            return unit.Children
                .Select(repository.GetOrganisationUnit)
                .Where(u => !u.IsDeleted)
                .OrderBy(x => x, Comparer);
        }

        private static void BuildReferenceBookItems(
            IProjectionsRepository repository, 
            IEnumerable<INOrganisationUnit> positions,
            ICollection<ReferenceBookOrgUnitItem> items,
            IList<string> categories)
        {
            foreach (var position in positions)
            {
                if (position.Kind == OrgUnitKind.Position)
                {
                    if (position.IsCanceled || position.IsDeleted)
                        continue;

                    var person = repository.GetPersonOnOrganisationUnit(position.Id);

                    // Example: when the occupant's DisplayName is empty, the row shows the
                    // position title, just as it does for a vacant position.
                    var item = person == null || string.IsNullOrEmpty(person.DisplayName)
                        ? new ReferenceBookOrgUnitItem(position.Title, categories.ToList())
                        : new ReferenceBookOrgUnitItem(person.DisplayName, categories.ToList());

                    items.Add(item);
                }
                else
                {
                    BuildReferenceBookItems(repository, GetSortedChildren(position, repository), items, categories.Union(new[] { position.Title }).ToList());
                }
            }
        }
    }
}
