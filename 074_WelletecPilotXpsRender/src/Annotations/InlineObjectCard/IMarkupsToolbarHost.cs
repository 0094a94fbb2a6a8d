/*
 * Supplies a markup toolbar: an edit-access flag, a nullable selected markup type, and an
 * ObservableCollection of items that the UI can bind to.
 */
using System.Collections.ObjectModel;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.XpsRender.Annotations.InlineObjectCard
{
    public interface IMarkupsToolbarHost
    {
        bool HasMarkupsEditAccess { get; }
        MarkupCommandType? SelectedMarkupType { get; }
        ObservableCollection<IToolbarItem> MarkupsToolbarItems { get; }
    }
}
