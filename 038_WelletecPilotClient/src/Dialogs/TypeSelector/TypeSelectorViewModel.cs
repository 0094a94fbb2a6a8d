using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.TypeSelector
{
    /// <summary>
    /// The type picker of the sharing settings: the repository's types (service types left out),
    /// the given ids checked; CheckedTypeIds is what the user left checked.
    /// </summary>
    public class TypeSelectorViewModel : PropertyChangedBase
    {
        public TypeSelectorViewModel(IProjectionsRepository repository, IEnumerable<int> typeIds)
        {
            var checkedIds = new HashSet<int>(typeIds ?? Enumerable.Empty<int>());
            Types = repository.GetTypes().Values
                .Where(x => !x.IsService)
                .OrderBy(x => x.Title)
                .Select(x => new TypeSelectorItem(x.Id, x.Title, checkedIds.Contains(x.Id)))
                .ToList();
        }

        public IReadOnlyList<TypeSelectorItem> Types { get; }

        public int[] CheckedTypeIds => Types.Where(x => x.IsChecked).Select(x => x.Id).ToArray();
    }

    public class TypeSelectorItem : PropertyChangedBase
    {
        private bool _isChecked;

        public TypeSelectorItem(int id, string title, bool isChecked)
        {
            Id = id;
            Title = title;
            _isChecked = isChecked;
        }

        public int Id { get; }

        public string Title { get; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                NotifyOfPropertyChange(nameof(IsChecked));
            }
        }
    }
}
