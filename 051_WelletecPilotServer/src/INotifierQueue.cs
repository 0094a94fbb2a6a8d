/*
 * Queues DNotificationChangeset items with an Action per person id. Unregister returns
 * notifications for a person id as an IEnumerable.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
  public interface INotifierQueue : IDisposable
  {
    void Enqueue(int personId, DNotificationChangeset notification, Action action);

    IEnumerable<DNotificationChangeset> Unregister(int personId);
  }
}
