/*
 * Builds annotations in a single pass without lasting subscriptions, and tells its listener when
 * every annotation folder of the current object has finished. The base hooks fill two collections:
 * all folder ids found, and the pending remark ids of each folder. FolderProcessed and
 * RemarkProcessed shrink these collections under one lock. Completion fires once both are empty.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.Xps.Annotations
{
    class FiniteAnnotationBuilder : AnnotationsBuilder
    {
        private Dictionary<Guid, List<Guid>> _folders;
        private HashSet<Guid> _allFolders;
        private object _locker = new object();

        public FiniteAnnotationBuilder(IProjectionsRepository repository,
            IContextThreadDispatcher dispatcher,
            INObject current,
            IFiniteAnnotationLoadListener listener,
            DateTime version)
            : base(repository, dispatcher, current, listener, version, true)
        {
            _folders = new Dictionary<Guid, List<Guid>>();
            _allFolders = new HashSet<Guid>();
            // Turns off the base class's subscriptions, so the builder stops following changes
            // after the initial load.
            _subscribe = false;
        }

        protected override void LoadPilotStoredAnnotations()
        {
            base.LoadPilotStoredAnnotations();
            // With no annotation folders, no folder will ever report back, so completion is
            // signalled here.
            if (_currentObject.Children.All(c => c.TypeId != _folderType.Id))
            {
                ((IFiniteAnnotationLoadListener)_listener).AnnotationLoadCompleted();
            }
        }

        protected override void ObjectProcessed(List<DChild> folders)
        {
            foreach (var folder in folders)
            {
                _allFolders.Add(folder.ObjectId);
            }
        }

        protected override void FolderProcessed(List<Guid> currentRemarks, Guid folderId)
        {
            lock (_locker)
            {
                // A folder is registered only once, and later reports for it are ignored.
                if (_folders.ContainsKey(folderId))
                {
                    //уже просчиталось
                    return;
                }
                else if (!currentRemarks.Any())
                {
                    // A folder with no remarks to wait for is finished at once.
                    CheckAllProcessed(folderId);
                }
                else
                {
                    var remarks = new List<Guid>();
                    remarks.AddRange(currentRemarks);
                    _folders.Add(folderId, remarks);
                }
            }
        }

        protected override void RemarkProcessed(IObject remark)
        {
            lock(_locker)
            {
                if (_folders.ContainsKey(remark.Parent.Id))
                {
                    // Each processed remark is struck off its folder's pending list, and an empty
                    // list finishes that folder.
                    _folders[remark.Parent.Id].Remove(remark.Id);
                    if(!_folders[remark.Parent.Id].Any())
                    {
                        CheckAllProcessed(remark.Parent.Id);
                    }
                }
            }
        }
        private void CheckAllProcessed(Guid folderId)
        {
            _folders.Remove(folderId);
            _allFolders.Remove(folderId);
            // Completion needs both collections empty. For example, if two folders were found and
            // one has finished, the other is still in _allFolders, so nothing fires yet.
            if (!_folders.Any() && !_allFolders.Any())
            {
                ((IFiniteAnnotationLoadListener)_listener).AnnotationLoadCompleted();
            }
        }
    }
}
