/*
 * Exposes an object card's control view models as an observable collection, along with who created
 * the card.
 */
namespace Welletec.Pilot.Client.ObjectCard
{
    using System.Collections.ObjectModel;

    public interface IObjectCard
    {
        ObservableCollection<CardControlViewModel> ViewModelCollection { get; }

        string CreatedBy { get; }
    }
}
