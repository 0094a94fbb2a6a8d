/*
 * Shows one merged attachment list over several child attachment managers and sends every add,
 * removal, sync and clear on to each child. Initialize rebuilds the merged list in _attachments.
 * It fills the list only when every child holds the same attachments in the same order; otherwise
 * it sets IsDifferent and leaves the list empty. Each change path ends with Initialize, called
 * either directly or as the LoadAttachments callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DataModifier.Objects;
using Welletec.Pilot.ProjectionsRepository;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Controls.ObjectCard.MultiObjectCard
{
    internal class MultiAttachmentsManager : AttachmentsManager
    {
        private readonly List<IAttachmentsManager> _attachmentsManagers;
        private readonly DelegateCommand _syncAttachmentsCommand;
        private readonly DelegateCommand _clearAttachmentsCommand;
        private bool _isDifferent;

        /// <summary>
        /// Initialize runs after _attachmentsManagers is assigned because it reads that list to
        /// build the merged view.
        /// </summary>
        public MultiAttachmentsManager(List<IAttachmentsManager> attachmentsManagers, IViewModelContext viewModelContext)
            : base(viewModelContext, Guid.NewGuid(), null)
        {
            _attachmentsManagers = attachmentsManagers;
            _syncAttachmentsCommand = new DelegateCommand(SyncAttachments);
            _clearAttachmentsCommand = new DelegateCommand(ClearAttachments);
            Initialize();
        }

        public bool IsDifferent
        {
            get => _isDifferent;
            set
            {
                // The change notification is raised on every set, even when the value stays the
                // same.
                _isDifferent = value;
                NotifyOfPropertyChange(nameof(IsDifferent));
            }
        }

        public ICommand SyncAttachmentsCommand => _syncAttachmentsCommand;

        public ICommand ClearAttachmentsCommand => _clearAttachmentsCommand;

        /// <summary>
        /// Returns the requested objects unchanged, even though AddAttachments skips ids a child
        /// already holds.
        /// </summary>
        protected override List<IObject> AddAttachmentsCore(List<IObject> objectsToAdd)
        {
            AddAttachments(objectsToAdd);
            return objectsToAdd;
        }

        protected override IObject OnExternalFileAttachmentPreprocessingCompleted(Stream fileStream,
            IModifier modifier,
            IObjectChangeBuilder objectChangeBuilder,
            int width = 0,
            int height = 0,
            int duration = 0,
            int webThumbWidth = 0,
            int webThumbHeight = 0)
        {
            // The base builds the new object from the uploaded file, and the object is then pushed
            // to every child so the merged view can be rebuilt from them.
            var newObject = base.OnExternalFileAttachmentPreprocessingCompleted(fileStream, modifier, objectChangeBuilder, width, height, duration, webThumbWidth, webThumbHeight);
            AddAttachments(new List<IObject> { newObject });
            return newObject;
        }

        protected override void RemoveAttachmentsCore(List<IAttachment> attachmentsList)
        {
            foreach (var attachment in attachmentsList)
            {
                RemoveAttachment(attachment);
            }
        }

        /// <summary>
        /// Matching is by storage item Id, not by instance, because the merged list holds objects
        /// built by GetAttachmentObject rather than the children's own attachment objects.
        /// </summary>
        protected override void RemoveAttachment(IAttachment attachment)
        {
            foreach (var attachmentsManager in _attachmentsManagers)
            {
                var actualAttachment = GetActualAttachment(attachmentsManager, attachment);
                attachmentsManager.Attachments.Remove(actualAttachment);
            }

            Initialize();
        }

        private void Initialize()
        {
            // The first child's attachments seed the comparison, and each later child must match
            // them element by element, in the same order, under IAttachment's default equality;
            // children holding [a, b] and [b, a] count as different.
            List<IAttachment> commonAttachments = null;
            _attachments.Clear();

            foreach (var attachmentsManager in _attachmentsManagers)
            {
                if (commonAttachments == null)
                {
                    commonAttachments = new List<IAttachment>(attachmentsManager.Attachments);
                    continue;
                }

                if (!AreSame(commonAttachments, attachmentsManager.Attachments))
                {
                    IsDifferent = true;
                    return;
                }
            }

            // With no child managers the method returns here, leaving _attachments empty and
            // IsDifferent unchanged.
            if (commonAttachments == null)
            {
                return;
            }

            IsDifferent = false;
            foreach (var attachment in commonAttachments)
            {
                _attachments.Add(GetAttachmentObject(((IStorageItemModel)attachment).StorageItem));
            }
        }

        private void ClearAttachments()
        {
            ClearAllAttachments();
            Initialize();
        }

        private void SyncAttachments()
        {
            // Collecting must come before clearing, because clearing empties the children the
            // union is read from; the union is then re-added to every child so they all end with
            // the same set.
            CollectAllAttachments();
            ClearAllAttachments();
            var attachmentsToAdd = _attachments.Select(a => ((IStorageItemModel)a).StorageItem).ToList();
            AddAttachments(attachmentsToAdd);
        }

        private void AddAttachments(IList<IObject> objectsToAdd)
        {
            foreach (var attachmentsManager in _attachmentsManagers)
            {
                var idsToIgnore = attachmentsManager.Attachments.Select(a => ((IStorageItemModel)a).StorageItem.Id);
                // Except drops ids the child already has and also duplicate ids in the input:
                // adding [1, 2, 2] to a child holding [2] loads only [1].
                var filteredObjectsToAdd = objectsToAdd.Select(s => s.Id).Except(idsToIgnore).ToList();
                attachmentsManager.LoadAttachments(filteredObjectsToAdd, Initialize);
            }
        }

        private void ClearAllAttachments()
        {
            foreach (var attachmentsManager in _attachmentsManagers)
            {
                attachmentsManager.RemoveAttachments(attachmentsManager.Attachments);
            }
        }

        private void CollectAllAttachments()
        {
            foreach (var attachmentsManager in _attachmentsManagers)
            {
                foreach (var attachment in attachmentsManager.Attachments)
                {
                    // Deduplicates by storage item Id and keeps the first occurrence, so an
                    // attachment shared by several children is collected once; items already in
                    // _attachments count as well.
                    if (_attachments.FirstOrDefault(a => ((IStorageItemModel)a).StorageItem.Id == ((IStorageItemModel)attachment).StorageItem.Id) == null)
                    {
                        _attachments.Add(attachment);
                    }
                }
            }
        }

        private bool AreSame(IEnumerable<IAttachment> first, IEnumerable<IAttachment> second)
        {
            return first.SequenceEqual(second);
        }

        private IAttachment GetActualAttachment(IAttachmentsManager attachmentsManager, IAttachment commonAttachment)
        {
            return attachmentsManager.Attachments.FirstOrDefault(x => ((IStorageItemModel)x).StorageItem.Id == ((IStorageItemModel)commonAttachment).StorageItem.Id );
        }
    }
}
