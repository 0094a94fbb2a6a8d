/*
 * Decides whether the current person should be added to the subscriber list of a change's new
 * state. Each public method first reads the person's id from the backend. It subscribes them when
 * the change has no old state. Otherwise it subscribes them only when they were not an old
 * subscriber and a comparison of the old and new file snapshots finds a difference. One method
 * compares signatures, the other compares file lists.
 */
using System;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client
{
    public interface ISubscriberChangeAnalyzer
    {
        void SubscribeIfNewSignatures();
        void SubscribeIfContentChanged();
    }

    public class SubscriberChangeAnalyzer : ISubscriberChangeAnalyzer
    {
        private readonly IBackend _backend;
        private readonly DChange _change;

        public SubscriberChangeAnalyzer(DChange change, IBackend backend)
        {
            _change = change;
            _backend = backend;
        }

        private bool IsContentChanged()
        {
            var oldFiles = _change.Old.ActualFileSnapshot.Files;
            var newFiles = _change.New.ActualFileSnapshot.Files;
            // When the lists differ, membership is checked both ways, so a reordered list with the
            // same files counts as unchanged.
            if (oldFiles.Equals(newFiles))
            {
                return false;
            }
            // Any new file not present in the old list counts as changed, and so does any old
            // file no longer present in the new list.
            return newFiles.Any(file => !oldFiles.Contains(file)) || oldFiles.Any(file => !newFiles.Contains(file));
        }

        private bool IsNewSignatureDefinitions()
        {
            // Only the first XPS-like file in each snapshot is compared.
            var oldFile = _change.Old.ActualFileSnapshot.Files.FirstOrDefault(p => FileExtensionHelper.IsXpsAlike(p.Name));
            var newFile = _change.New.ActualFileSnapshot.Files.FirstOrDefault(p => FileExtensionHelper.IsXpsAlike(p.Name));

            // A newly appearing XPS-like file counts as new definitions, but a removed one does
            // not.
            if (oldFile == null)
                return newFile != null;
            if (newFile == null)
                return false;

            var oldSignatures = oldFile.Signatures;
            var newSignatures = newFile.Signatures;

            // Order matters here, so reordered signatures count as new.
            return !oldSignatures.SequenceEqual(newSignatures);
        }

        public void SubscribeIfNewSignatures()
        {
            int personId = _backend.CurrentPerson().Id;
            // With no old state the person is subscribed without any comparison, which relies on
            // New being non-null.
            if (_change.Old == null || (!_change.Old.Subscribers.Contains(personId) && IsNewSignatureDefinitions()))
            {
                _change.New.Subscribers.Add(personId);
            }
        }

        public void SubscribeIfContentChanged()
        {
            int personId = _backend.CurrentPerson().Id;
            if (_change.Old == null || (!_change.Old.Subscribers.Contains(personId) && IsContentChanged()))
            {
                _change.New.Subscribers.Add(personId);
            }
        }
    }
}
