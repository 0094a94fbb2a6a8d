/*
 * Internal queue of settings changes to upload, with enqueue, removal and Stop.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    interface ISettingsUploadQueue
    {
        void Enqueue(INSettingsChange change);
        void Remove(INSettingsChange change);
        void Stop();
    }
}
