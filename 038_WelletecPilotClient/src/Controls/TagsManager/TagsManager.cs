using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls.TagsManager
{
    /// <summary>
    /// The tags of a task being edited. A tag is removed through RemoveTagCommand unless the
    /// manager is read-only; SortedTags is the order in which the tags are saved.
    /// </summary>
    internal class TagsManager : PropertyChangedBase, ITagsManager
    {
        private bool _isReadonly;

        public TagsManager()
        {
            RemoveTagCommand = new DelegateCommand<TagItem>(RemoveTag, CanRemoveTag);
        }

        public ObservableCollection<TagItem> Tags { get; } = new ObservableCollection<TagItem>();

        public DelegateCommand<TagItem> RemoveTagCommand { get; }

        public bool IsReadonly
        {
            get { return _isReadonly; }
            set
            {
                if (_isReadonly == value)
                    return;

                _isReadonly = value;
                NotifyOfPropertyChange(nameof(IsReadonly));
                RemoveTagCommand.RaiseCanExecuteChanged();
            }
        }

        public List<TagItem> SortedTags =>
            Tags.OrderBy(t => t.Title, StringComparer.CurrentCultureIgnoreCase).ToList();

        private void RemoveTag(TagItem tag)
        {
            if (tag != null && !IsReadonly)
                Tags.Remove(tag);
        }

        private bool CanRemoveTag(TagItem tag)
        {
            return tag != null && !IsReadonly;
        }
    }
}
