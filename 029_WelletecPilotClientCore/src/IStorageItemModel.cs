/*
 * Declares small model interfaces that build on one another. One exposes a stored object and one
 * an object state. A combined item model adds deletion details, a child count for display, an
 * icon, flags, type and creator. Two helpers give an id with a title and a picker dialog for
 * organisation units.
 */
using Welletec.Pilot.ProjectionsRepository;
using System.Windows.Media;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ClientCore
{
    public interface IStorageItemModel
    {
        IObject StorageItem { get; }
    }
}

namespace Welletec.Pilot.ClientCore
{
    public interface IStateItemModel
    {
        ObjectState State { get; }
    }
}

namespace Welletec.Pilot.ClientCore
{
    /// <summary>
    /// Combines state, synchronization state and stored object, so one instance serves each of
    /// those narrower views.
    /// </summary>
    public interface IObjectItemModel : IStateItemModel, Welletec.Pilot.Client.Common.ISynchronizationStateModel, IStorageItemModel
    {
        string DeleteUserName { get; }
        IObjectTitleProvider DeleteSource { get; }
        /// <summary>
        /// Nullable, so an item may have no deletion date.
        /// </summary>
        System.DateTime? DeleteDate { get; }

        string DisplayChildrenCount { get; }

        ImageSource FallIntoListViewIcon { get; }

        bool IsSecret { get; }
        bool IsReadOnly { get; }

        INType Type { get; }

        string CreatorDisplayName { get; }
    }

    public interface IObjectTitleProvider
    {
        System.Guid Id { get; }
        string Title { get; }
    }
}

namespace Welletec.Pilot.ClientCore
{
    public interface IOrganisationUnitDialogPicker
    {
        /// <summary>
        /// Returns a nullable bool in the manner of WPF dialog results. The picked pairs come back
        /// through the out parameter.
        /// </summary>
        bool? ShowSignatureRequestViewPickerDialog(
            Welletec.Pilot.ProjectionsRepository.IProjectionsRepository repository,
            out System.Collections.Generic.IReadOnlyList<(int, string)> result);
    }
}
