/*
 * Lays out attribute editors on an object card so that consecutive grouped attributes share one
 * row. Setting the attached HostWidth on an element whose DataContext is an ICardControlViewModel
 * calls GetAttributeWidth, which builds a name-to-group map from the type's attributes in display
 * order. It then splits the host width among that group's members, with margins between
 * neighbours. When each share would be too narrow, the attribute keeps the full width instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public class AttributeItemWidthGrouping
    {
        /// <summary>
        /// Smallest per-member share of the row; below it grouping is dropped. Both values are
        /// mutable statics shared by every card.
        /// </summary>
        public static double MinGroupedAttributeWidth = 150;
        /// <summary>
        /// Applied on each inner side, so two neighbours end up separated by twice this value.
        /// </summary>
        public static double GroupedAttributeMargin = 3;
        public static readonly DependencyProperty HostWidthProperty =
            DependencyProperty.RegisterAttached("HostWidth", typeof(double), typeof(AttributeItemWidthGrouping), new PropertyMetadata(0.0, HostWidthChanged));


        public static void SetHostWidth(DependencyObject element, double value)
        {
            element.SetValue(HostWidthProperty, value);
        }

        public static double GetHostWidth(DependencyObject element)
        {
            return (double)element.GetValue(HostWidthProperty);
        }

        static void HostWidthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var width = (double)e.NewValue;
            var attrElement = (FrameworkElement)sender;
            // Elements bound to anything other than a card view model are left untouched.
            var cardControlViewModel = attrElement.DataContext as ICardControlViewModel;
            if (cardControlViewModel == null)
            {
                return;
            }
            var aw = GetAttributeWidth(width, cardControlViewModel.Attribute, cardControlViewModel.Type);
            // A non-positive computed width, as when the host width is 0, falls back to the raw
            // host width.
            attrElement.Width = aw.Width > 0 ? aw.Width : width;
            attrElement.Margin = aw.Margin;
        }

        public static AttributeWidth GetAttributeWidth(double hostWidth, INAttribute attribute, INType type)
        {
            if (hostWidth > 0)
            {
                // Positive widths lose one unit, so 400 becomes 399 before any splitting.
                hostWidth--;
            }
            AttributeWidth result = new AttributeWidth(new Thickness(0), hostWidth);
            // Attributes outside the type get the full width with zero margin.
            if (!type.Attributes.Contains(attribute))
            {
                return result;
            }
            // The map is rebuilt from the type's attributes on every call.
            var groupSizeDictionary = BuildGroupSizeDictionary(type);
            // when dictionary does not contains name of attribute we will use default size for it
            if (!groupSizeDictionary.ContainsKey(attribute.Name))
            {
                return result;
            }
            AttributeGroupInfo info = groupSizeDictionary[attribute.Name];
            // Example: host 400 gives 399; a two-member group gets floor(199.5) = 199, and the
            // first member loses a right margin of 3, leaving 196. A three-member group gets 133,
            // which is under 150, so it falls back to 399.
            double calcWidth = Math.Floor(hostWidth / info.GroupSize);
            // attribute in group
            if (calcWidth >= MinGroupedAttributeWidth && info.GroupSize > 1)
            {
                Thickness margin = new Thickness(0);
                if (info.IndexInGroup == 0)
                {
                    // first attribute in group
                    margin = new Thickness(0, 0, GroupedAttributeMargin, 0);
                }
                // Because the group size is above 1 here, the first and last indices always
                // differ.
                if (info.IndexInGroup == info.GroupSize - 1) {
                    // last attribute in group
                    margin = new Thickness(GroupedAttributeMargin, 0, 0, 0);
                }
                if (info.IndexInGroup > 0 && info.IndexInGroup < info.GroupSize - 1) {
                    // attribute in middle of group
                    margin = new Thickness(GroupedAttributeMargin, 0, GroupedAttributeMargin, 0);
                }
                double width = calcWidth - margin.Left - margin.Right;
                result = new AttributeWidth (margin, width);
            }
            return result;
        }

        public static Dictionary<string, AttributeGroupInfo> BuildGroupSizeDictionary(INType type)
        {
            Dictionary<string, AttributeGroupInfo> dictionary = new Dictionary<string, AttributeGroupInfo>();
            // OrderBy is stable, so attributes with equal DisplaySortOrder keep their original
            // order.
            var orderedAttributes = type.Attributes.ToList().OrderBy(x => x.DisplaySortOrder).ToList();
            if (orderedAttributes.Count == 0)
            {
                return dictionary;
            }
            List<string> currentGroup = new List<string>();
            // The first attribute always opens a group, whatever its InGroup flag. Later
            // attributes with InGroup join the open group, and any other attribute closes it and
            // starts a new one.
            currentGroup.Add(orderedAttributes[0].Name);
            for (int i = 1; i < orderedAttributes.Count; i++)
            {
                var attribute = orderedAttributes[i];
                if (attribute.InGroup)
                {
                    currentGroup.Add(attribute.Name);
                }
                if (!attribute.InGroup)
                {
                    foreach (string grouppedAttribute in currentGroup)
                    {
                        // IndexOf finds a member's position by name, and Add throws on a repeated
                        // key, so names must be unique within the type.
                        dictionary.Add(grouppedAttribute, new AttributeGroupInfo(currentGroup.Count, currentGroup.IndexOf(grouppedAttribute)));
                    }
                    if (!attribute.InGroup)
                    {
                        currentGroup = new List<string> { attribute.Name };
                    }
                }
            }
            // for last attributes in group
            foreach (string grouppedAttribute in currentGroup)
            {
                dictionary.Add(grouppedAttribute, new AttributeGroupInfo(currentGroup.Count, currentGroup.IndexOf(grouppedAttribute)));
            }
            return dictionary;
        }
    }

    public class AttributeGroupInfo
    {
        public int GroupSize { get; private set; }
        public int IndexInGroup { get; private set; }

        public AttributeGroupInfo(int groupSize, int indexInGroup)
        {
            GroupSize = groupSize;
            IndexInGroup = indexInGroup;
        }

        /// <summary>
        /// Two infos are equal when both the group size and the index match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var attributeSizeInfo = obj as AttributeGroupInfo;
            return attributeSizeInfo != null &&
                   attributeSizeInfo.GroupSize == GroupSize &&
                   attributeSizeInfo.IndexInGroup == IndexInGroup;
        }

        public override int GetHashCode()
        {
            return GroupSize.GetHashCode() ^ IndexInGroup.GetHashCode();
        }
    }
}
