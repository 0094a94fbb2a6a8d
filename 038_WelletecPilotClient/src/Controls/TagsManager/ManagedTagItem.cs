using System;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.TagsManager
{
    /// <summary>
    /// A tag kept in a tags manager. A project tag (a Guid) loads its project and shows the
    /// project's title once loaded; until then, or when the project cannot be loaded, the text
    /// itself is shown.
    /// </summary>
    internal class ManagedTagItem : TagItem
    {
        private string _title;

        public ManagedTagItem(string value, ITagsManager manager, IProjectionsRepository repository,
            IConnectionListener connectionListener, IContextThreadDispatcher dispatcher)
            : base(value)
        {
            _title = value;
            if (Guid.TryParse(value, out var projectId))
            {
                var loader = new ObjectsLoader(repository, connectionListener, dispatcher);
                loader.Load(new[] { projectId }, OnProjectLoaded);
            }
        }

        public override string Title => _title;

        private void OnProjectLoaded(System.Collections.Generic.IEnumerable<IObject> objects)
        {
            var project = objects.FirstOrDefault();
            if (project == null)
                return;

            _title = project.Title;
            NotifyOfPropertyChange(nameof(Title));
        }
    }
}
