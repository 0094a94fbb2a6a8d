/*
 * Attached properties that turn a WPF ComboBox into a picker over a reference-book object tree.
 * Setting ViewModel parses the attribute's reference-book configuration and loads the source
 * subtree with ReferenceBookLoader on the dispatcher. It then flattens the tree into
 * ReferenceBookItem rows, grouped by their ancestor titles, and sends each selection back to the
 * card view model. GetCollectionView, BuildReferenceBookItems and GetSortedChildren recurse
 * together over the loaded id-to-object dictionary, and ReferenceBookItemComparer sorts each
 * level. BlockTyping separately hooks or unhooks preview handlers that reject typed text, most
 * keys and paste.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook
{
    public static class ReferenceBookComboBoxBehavior
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.RegisterAttached(
                "ViewModel",
                typeof(CardControlViewModel),
                typeof(ReferenceBookComboBoxBehavior),
                new PropertyMetadata(null, OnViewModelChanged));

        /// <summary>
        /// When true, OnBlockTypingChanged attaches handlers that leave the combo box usable only
        /// by selection; false detaches them again.
        /// </summary>
        public static readonly DependencyProperty BlockTypingProperty =
            DependencyProperty.RegisterAttached(
                "BlockTyping",
                typeof(bool),
                typeof(ReferenceBookComboBoxBehavior),
                new PropertyMetadata(false, OnBlockTypingChanged));

        public static CardControlViewModel GetViewModel(DependencyObject obj)
        {
            return (CardControlViewModel)obj.GetValue(ViewModelProperty);
        }

        public static void SetViewModel(DependencyObject obj, CardControlViewModel value)
        {
            obj.SetValue(ViewModelProperty, value);
        }

        public static void SetBlockTyping(DependencyObject o, bool v)
        {
            o.SetValue(BlockTypingProperty, v);
        }

        public static bool GetBlockTyping(DependencyObject o)
        {
            return (bool)o.GetValue(BlockTypingProperty);
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only ComboBox targets are supported here: attaching to any other element throws,
            // while BlockTyping silently ignores such targets.
            var comboBox = d as ComboBox;
            if (comboBox == null)
                throw new NotSupportedException();

            if (e.NewValue == null)
                return;

            var viewModel = (CardControlViewModel)e.NewValue;
            // The configuration is parsed once and captured by the closures below, so this load
            // keeps using these settings.
            var configuration = AttributeConfigurationExtensions.ParsedConfiguration(viewModel.Attribute).ReferenceBookConfiguration;
            
            var filter = new ListViewTypeFilter(() => viewModel.Repository);

            comboBox.Dispatcher.RunAsync(() =>
            {
                ComboBoxEx.SetIsLoading(comboBox, true);
                var context = viewModel.Context;
                var loader = new ReferenceBookLoader(context, viewModel.DialogService.UiThreadDispatcher);
                loader.Completed += (sender, args) =>
                {
                    // args.SourceId is the root whose descendants become rows; ItemsSource ends up
                    // null when the flattening yields no rows.
                    comboBox.ItemsSource = GetCollectionView(args.SourceId, args.Objects, context, configuration.StringFormat, configuration.ElementsTypes, filter);
                    // Text is bound to Value on the combo box's DataContext and pushed on every
                    // change rather than on focus loss.
                    comboBox.SetBinding(ComboBox.TextProperty, new Binding("Value") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    comboBox.IsTextSearchCaseSensitive = false;
                    // Subscribed after ItemsSource is set, so replacing the items above does not
                    // reach OnSelectedItemChanged; a selection that is not a ReferenceBookItem
                    // arrives as null and is ignored.
                    comboBox.SelectionChanged += (o, a) => OnSelectedItemChanged(comboBox.SelectedItem as ReferenceBookItem, viewModel);
                    ComboBoxEx.SetIsLoading(comboBox, false);
                };
                loader.Load(configuration.Source);
            });
        }

        /// <summary>
        /// Applies a chosen row to the card: first optional auto-fill of other attributes from the
        /// chosen object, then the link flag and a single target id.
        /// </summary>
        public static void OnSelectedItemChanged(ReferenceBookItem selectedItem, CardControlViewModel cardControlViewModel)
        {
            if (selectedItem == null)
                return;

            var rb = AttributeConfigurationExtensions.ParsedConfiguration(cardControlViewModel.Attribute).ReferenceBookConfiguration;

            // AutoFill counts as on when the attribute has no reference-book configuration, but
            // without one the link settings below stay untouched.
            if (rb?.AutoFill ?? true)
            {
                cardControlViewModel.AutoFillCardAttributesFromSelectedValue(selectedItem.Object);
            }

            if (rb == null)
                return;

            cardControlViewModel.IsCreateLink = rb.CreateLink;
            cardControlViewModel.TargetIds = new[] { selectedItem.Object.Id };
        }

        /// <summary>
        /// Example: rows with categories ["A","B"] and ["C"] give max 2, so the view groups by
        /// Categories[0] and then by Categories[1].
        /// </summary>
        private static IEnumerable GetCollectionView(
            Guid sourceId, 
            Dictionary<Guid, IObject> objects, 
            IContextWrapper contextWrapper,
            string stringFormat,
            IList<string> typesToShow,
            ITypeFilter filter)
        {
            var result = new List<ReferenceBookItem>();

            BuildReferenceBookItems(sourceId, objects, contextWrapper, new string[0], stringFormat, result, typesToShow, filter);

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

        /// <summary>
        /// Depth-first walk in which categories holds the titles of the container ancestors passed
        /// through, so each row groups under its path.
        /// </summary>
        private static void BuildReferenceBookItems(
            Guid parentId,
            Dictionary<Guid, IObject> objects,
            IContextWrapper contextWrapper,
            IList<string> categories,
            string stringFormat,
            List<ReferenceBookItem> result,
            IList<string> typesToShow,
            ITypeFilter filter)
        {
            var children = GetSortedChildren(parentId, objects, contextWrapper, typesToShow, filter, stringFormat);
            if (children == null)
                return;

            foreach (var child in children)
            {
                // A child becomes a row when its type allows no visible child types or its type
                // name is listed in ElementsTypes, so a listed container type is shown as a row
                // and not descended into.
                if (IsLeaf(child.Object, contextWrapper.GetRepository()) || typesToShow.Contains(child.Type.Name))
                {
                    // With a format string, the row text is built from the object's attributes
                    // using invariant culture. Otherwise the object's title is used, and rows
                    // whose text is empty are dropped.
                    var title = string.IsNullOrEmpty(stringFormat)
                        ? child.Title
                        : DictionaryStringFormatterEx.Format(stringFormat, child.Object.Source.Attributes.ToDictionary(a => a.Key, a => a.Value), CultureInfo.InvariantCulture, false);

                    if (!string.IsNullOrEmpty(title))
                    {
                        result.Add(new ReferenceBookItem(child.Object, title, categories.ToList()));
                    }
                }
                else
                {
                    // Union drops a title already on the path, so a container titled like one of
                    // its ancestors adds no new group level.
                    BuildReferenceBookItems(child.Object.Id, objects, contextWrapper, categories.Union(new[] { child.Title }).ToList(), stringFormat, result, typesToShow, filter);
                }
            }
        }

        /// <summary>
        /// Returns one sorted level of children as placeholder items with empty display text and no
        /// categories; callers only use their Object, Type and Title.
        /// </summary>
        private static IEnumerable<ReferenceBookItem> GetSortedChildren(
            Guid parentId, 
            Dictionary<Guid, IObject> objects,
            IContextWrapper contextWrapper,
            IList<string> typesToShow,
            ITypeFilter filter,
            string stringFormat)
        {
            if (!objects.TryGetValue(parentId, out var obj))
                return null;

            // Children must pass the type filter and be among the loaded objects. With an
            // ElementsTypes list, leaves of unlisted types are dropped, but containers stay so
            // their contents can still be reached.
            var children = obj.Children
                .Filter(filter)
                .Where(objects.ContainsKey)
                .Select(x => objects[x])
                .Where(x => !typesToShow.Any() || !IsLeaf(x, contextWrapper.GetRepository()) || typesToShow.Contains(x.Type.Name))
                .Select(x => new ReferenceBookItem(x, string.Empty, new List<string>()))
                .ToList();

            // The sort state stored for this node is reused; when there is none, the level sorts
            // by Title ascending.
            var sortState = contextWrapper.SortingService.GetNodeSortState(parentId);

            if (sortState == null)
                sortState = new NodeSortStateS(Guid.Empty, "Title", System.ComponentModel.ListSortDirection.Ascending);
            
            // The property name is resolved on ReferenceBookItem by reflection, so it must match
            // one of its properties such as Title, Created or Author.
            children.Sort(new ReferenceBookItemComparer(new SortStateS(sortState.PropertyName, sortState.SortDirection)));

            return children;
        }

        /// <summary>
        /// A type counts as a leaf when it declares no child types, or when every child type it
        /// declares is deleted or a service type.
        /// </summary>
        private static bool IsLeaf(IObject obj, IProjectionsRepository repository)
        {
            return !obj.Type.Children.Any(x =>
            {
                var type = repository.GetType(x);
                return !type.IsDeleted && !type.IsService;
            });
        }

        private static void OnBlockTypingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = d as ComboBox;
            if (comboBox == null)
                return;

            if ((bool)e.NewValue)
            {
                comboBox.PreviewTextInput += OnTextInput;
                comboBox.PreviewKeyDown += OnKeyDown;
                DataObject.AddPastingHandler(comboBox, OnPaste);
            }
            else
            {
                comboBox.PreviewTextInput -= OnTextInput;
                comboBox.PreviewKeyDown -= OnKeyDown;
                DataObject.RemovePastingHandler(comboBox, OnPaste);
            }
        }

        private static void OnTextInput(object s, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Only keys that move, confirm, cancel or open the drop-down pass; Backspace, Delete and
        /// every other key are marked handled.
        /// </summary>
        private static void OnKeyDown(object s, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Tab:
                case System.Windows.Input.Key.Return:
                case System.Windows.Input.Key.Escape:
                case System.Windows.Input.Key.Up:
                case System.Windows.Input.Key.Down:
                case System.Windows.Input.Key.F4:
                    return;
                // Space alone is blocked, but Alt+Space passes through so the window's system menu
                // can still open.
                case System.Windows.Input.Key.Space:
                    if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Alt) != 0)
                        return;
                    break;
            }

            e.Handled = true;
        }

        private static void OnPaste(object s, DataObjectPastingEventArgs e)
        {
            e.CancelCommand();
        }
    }
}
