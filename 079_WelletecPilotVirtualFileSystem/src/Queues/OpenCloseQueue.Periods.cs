using System;
using System.Collections.Concurrent;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    /// <summary>
    /// How long a file has been open or closed: 079's items keep their open handles but no open
    /// and close times (038's older items did), so the queue notes them as the drive reports
    /// the opens and closes.
    /// </summary>
    abstract partial class OpenCloseQueue
    {
        private readonly ConcurrentDictionary<Guid, DateTime> _openTimes = new ConcurrentDictionary<Guid, DateTime>();
        private readonly ConcurrentDictionary<Guid, DateTime> _closeTimes = new ConcurrentDictionary<Guid, DateTime>();

        private void Opened(ProjectFile projectFile)
        {
            _openTimes[projectFile.StorageItem.Id] = DateTime.UtcNow;
            _closeTimes.TryRemove(projectFile.StorageItem.Id, out _);
        }

        private void Closed(ProjectFile projectFile)
        {
            _closeTimes[projectFile.StorageItem.Id] = DateTime.UtcNow;
            _openTimes.TryRemove(projectFile.StorageItem.Id, out _);
        }

        protected TimeSpan OpenPeriod(ProjectFile projectFile)
        {
            return _openTimes.TryGetValue(projectFile.StorageItem.Id, out var openTime) ? DateTime.UtcNow - openTime : TimeSpan.Zero;
        }

        protected TimeSpan ClosePeriod(ProjectFile projectFile)
        {
            return _closeTimes.TryGetValue(projectFile.StorageItem.Id, out var closeTime) ? DateTime.UtcNow - closeTime : TimeSpan.Zero;
        }
    }
}
