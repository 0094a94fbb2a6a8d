/*
 * Data provider listener that can also return the integer subscriber ids for a given object.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    public interface ISubscriptionManager : IDataProviderListener
    {
        IReadOnlyCollection<int> GetSubscribers(INObject obj);
    }
}
