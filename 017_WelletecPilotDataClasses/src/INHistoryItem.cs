/*
 * One history entry of an object with reason, creation time, creator, the recorded INObject and
 * ChangeAvailableDueToPerson.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public interface INHistoryItem : IProvideDto<DHistoryItem>
    {
        Guid Id { get; }
    
        Guid ObjectId { get; }
    
        string Reason { get; }
    
        DateTime Created { get; }
    
        int CreatorId { get; }
    
        INObject Object { get; }

        int ChangeAvailableDueToPerson { get; }
    }
}
