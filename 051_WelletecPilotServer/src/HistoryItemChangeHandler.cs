/*
 * Records a history item when an existing object changes and the change carries a history item id.
 * The item stores the object's old state together with the changeset's creator, time and reason,
 * and its id is then linked to the object.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    class HistoryItemChangeHandler : ISpecificChangeHandler
    {
        private readonly IServerStorage _writer;
        private readonly ChangeByPositionCalculator _calculator;
        private readonly INPerson _person;

        public HistoryItemChangeHandler(
            IServerStorage writer,
            ChangeByPositionCalculator calculator,
            INPerson person)
        {
            _writer = writer;
            _calculator = calculator;
            _person = person;
        }

        public async Task HandleAsync(DObject obj, INChange change, IMetadataStorage metadataStorage, INChangesetData changesetData)
        {
            if (change.Old != null &&
                change.HistoryItemId != default)
            {
                // The value stays -1 when no position of the person allows the change. The loop
                // has no break, so when several positions allow it the last one in Positions wins;
                // for example, positions 3 and 7 both allowed gives 7.
                var changeAvailableForPosition = -1;
                foreach (var personPosition in _person.Positions)
                {
                    var available = await _calculator.IsChangeAvailableForPositionAsync(change, personPosition);
                    if (available)
                    {
                        changeAvailableForPosition = personPosition;
                    }
                }

                var historyItem = new DHistoryItem
                {
                    Id = change.HistoryItemId,
                    ObjectId = change.New.Id,
                    CreatorId = changesetData.CreatorId,
                    Created = changesetData.Created,
                    Reason = changesetData.Reason,
                    Object = change.Old.Dto,
                    ChangeAvailableDueToPerson = _calculator.PersonOnPosition(changeAvailableForPosition)
                };
                // The item is written before its id is added to the object's list, so a failed
                // write leaves the object unchanged.
                await _writer.AddHistoryItemAsync(historyItem);
                obj.HistoryItems.Add(historyItem.Id);
            }
        }
    }
}
