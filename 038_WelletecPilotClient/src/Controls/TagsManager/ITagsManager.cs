/*
 * Tag manager contract: an observable tag collection, a Prism command that removes a given tag, a
 * read-only switch and a sorted list.
 */
using Microsoft.Practices.Prism.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.Client.Controls.TagsManager
{
    interface ITagsManager
    {
        ObservableCollection<TagItem> Tags { get; }
        DelegateCommand<TagItem> RemoveTagCommand { get; }
        bool IsReadonly { get; set; }
        List<TagItem> SortedTags { get; }
    }
}
