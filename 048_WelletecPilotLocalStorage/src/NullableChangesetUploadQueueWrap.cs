/*
 * Forwards each queue call to a replaceable inner queue and does nothing while none is set, so
 * callers need no null checks.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    internal class NullableChangesetUploadQueueWrap : IChangesetUploadQueueWrap
    {
        private IChangesetUploadQueueWrap _instance;

        public IChangesetUploadQueueWrap Instance
        {
            get => _instance;
            set => _instance = value;
        }

        public void Enqueue(INChangesetData changeset)
        {
            _instance?.Enqueue(changeset);
        }

        public void Remove(INChangesetData changeset)
        {
            _instance?.Remove(changeset);
        }

        public void Stop()
        {
            _instance?.Stop();
        }

        public IDataProviderListener DataProviderListener
        {
            // Reads null while no inner queue is set.
            get => _instance?.DataProviderListener;
            set
            {
                // Without an inner queue the listener is discarded, so set it again after
                // assigning Instance.
                if (_instance != null)
                {
                    _instance.DataProviderListener = value;
                }
            }
        }
    }
}
