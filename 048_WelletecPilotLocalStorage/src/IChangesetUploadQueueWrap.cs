/*
 * Adds stopping and a settable data provider listener to the upload queue contract.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    internal interface IChangesetUploadQueueWrap : IChangesetUploadQueue
    {
        void Stop();

        IDataProviderListener DataProviderListener { get; set; }
    }
}
