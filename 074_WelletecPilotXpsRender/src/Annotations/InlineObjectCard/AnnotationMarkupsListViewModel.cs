/*
 * Keeps a selectable list of one annotation's markups and sits between each list item and an outer
 * selection host. Items are built from those markup containers that have a Markup value. Selection
 * changes reported to it are forwarded to the outer host and refresh HasSelectedItem.
 * IsNewMarkupSelected records whether the current selection came from AddNewMarkup rather than
 * from a user pick.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Annotations.InlineObjectCard
{
    public class AnnotationMarkupsListViewModel : PropertyChangedBase, IAnnotationMarkupsListViewModel, IMarkupsListSelectionHost
    {
        private readonly IMarkupsListSelectionHost _markupsListSelectionHost;

        public ObservableCollection<MarkupListItem> Items { get; } = new ObservableCollection<MarkupListItem>();

        public AnnotationMarkupsListViewModel(IMarkupsListSelectionHost markupsListSelectionHost, AnnotationContainerWithAttributes annotation)
        {
            _markupsListSelectionHost = markupsListSelectionHost;
            // A container whose Markup is null gets no list item.
            foreach (var container in annotation.Markups)
            {
                if (container.Markup != null)
                    Items.Add(new MarkupListItem(this, container));
            }
        }

        public bool HasMarkups
        {
            get { return Items.Count > 0; }
        }

        public bool HasSelectedItem
        {
            get { return Items.Any(x => x.IsSelected); }
        }

        public bool IsNewMarkupSelected { get; private set; }

        /// <summary>
        /// An unknown id is ignored, and other items keep their selection.
        /// </summary>
        public void SelectMarkup(int markupId)
        {
            var markup = Items.FirstOrDefault(x => x.Id == markupId);
            if (markup != null)
                markup.IsSelected = true;
        }

        public void UnselectAll()
        {
            Items.ForEach(x => x.IsSelected = false);
        }

        /// <summary>
        /// Any selection change clears the new-markup flag. HasSelectedItem is announced here
        /// because it is computed and has no setter to raise the notification.
        /// </summary>
        public void OnMarkupSelectionChanged(Guid annotationId, int markupId, bool isSelected)
        {
            _markupsListSelectionHost.OnMarkupSelectionChanged(annotationId, markupId, isSelected);
            IsNewMarkupSelected = false;
            NotifyOfPropertyChange(nameof(HasSelectedItem));
        }

        public void AddNewMarkup(AnnotationContainer markupContainer)
        {
            // The new item is appended at the end, which is why Last() finds it.
            Items.Add(new MarkupListItem(this, markupContainer));
            // The flag is set after selecting, because the item's selection callback clears it.
            Items.Last().IsSelected = true;
            IsNewMarkupSelected = true;
        }
    }
}
