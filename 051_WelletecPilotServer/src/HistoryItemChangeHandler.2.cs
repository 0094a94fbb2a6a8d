/*
 * Records a history item for a change to an existing object. The item stores the object's old
 * state with the changeset creator, time and reason, and its id is appended to the object's
 * history list.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
	internal class HistoryItemChangeHandler : ISpecificChangeHandler
	{
		private readonly IServerStorage _writer;
		private readonly ChangeByPositionCalculator _calculator;
		private readonly INPerson _person;

		public HistoryItemChangeHandler(IServerStorage writer, ChangeByPositionCalculator calculator,
			INPerson person)
		{
			_writer = writer;
			_calculator = calculator;
			_person = person;
		}

		public async Task HandleAsync(DObject obj, INChange change, IMetadataStorage metadataStorage, INChangesetData changesetData)
		{
			// Changes with no old state, or with an empty history item id, produce no history
			// item.
			if (change.Old != null && change.HistoryItemId != System.Guid.Empty)
			{
				int changeAvailableForPosition = -1;
				foreach (int personPosition in _person.Positions)
				{
					// The last of the person's positions for which the change is available is
					// kept; if there is none, -1 is passed to PersonOnPosition.
					if (await _calculator.IsChangeAvailableForPositionAsync(change, personPosition))
						changeAvailableForPosition = personPosition;
				}

				var historyItem = new DHistoryItem
				{
					Id = change.HistoryItemId,
					ObjectId = change.New.Id,
					CreatorId = changesetData.CreatorId,
					Created = changesetData.Created,
					Reason = changesetData.Reason,
					Object = ((IProvideDto<DObject>)change.Old).Dto,
					ChangeAvailableDueToPerson = _calculator.PersonOnPosition(changeAvailableForPosition)
				};
				await _writer.AddHistoryItemAsync(historyItem);
				obj.HistoryItems.Add(historyItem.Id);
			}
		}
	}
}
