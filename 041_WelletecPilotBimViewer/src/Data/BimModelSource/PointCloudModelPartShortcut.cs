/*
 * A point-cloud model part reached through a shortcut object. The base class keeps the model
 * part's own data object, while this class keeps the shortcut object separately. The parent id,
 * shortcut id and transformation storage are all read from the shortcut. IsReady starts false and
 * is set only by SetSource, once both the source and the shortcut are present. Until then,
 * building or dropping the cache does nothing. InvalidateParent creates the project node and sends
 * it to the update service on its first call. Later calls only re-parent the node when the
 * shortcut's parent has changed.
 */
using System;
using Welletec.Pilot.BimViewer.Data.ChangeWatcher;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.SDK;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimUtils.Database;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    class PointCloudModelPartShortcut : PointCloudModelPart
    {
        private IDataObject _shortcutSource;

        /// <summary>
        /// The constructor is protected, so instances come from Create or from subclasses.
        /// </summary>
        protected PointCloudModelPartShortcut(IDataObject source, IDataObject shortcut, IObjectsRepository repository,
            IObjectModifier modifier, IUpdateDataService updateDataService,
            IBimObjectChangeWatcher<IModelPartChangeWatcherListener> watcher, IExceptionListener exceptionListener,
            IFilesInUseContainer filesInUseContainer, IFileProvider fileProvider, IRebuildOperationsListener operationListener)
            : base(source, repository, modifier, updateDataService, watcher, exceptionListener, filesInUseContainer, fileProvider, operationListener)
        {
            _shortcutSource = shortcut;
        }

        public static PointCloudModelPartShortcut Create(IDataObject source, IDataObject shortcut,
            IObjectsRepository repository, IObjectModifier modifier,
           IUpdateDataService updateDataService, IBimObjectChangeWatcher<IModelPartChangeWatcherListener> watcher,
           IExceptionListener exceptionListener, IFilesInUseContainer filesInUseContainer, IFileProvider fileProvider, IRebuildOperationsListener operationsListener)
        {
            var result = new PointCloudModelPartShortcut(source, shortcut, repository, modifier, updateDataService, watcher, exceptionListener, filesInUseContainer, fileProvider, operationsListener);
            // CheckAttributes runs on the fully built object before it is handed out.
            result.CheckAttributes();
            return result;
        }

        /// <summary>
        /// Goes from false to true only in SetSource. Nothing in this class sets it back to false.
        /// </summary>
        public override bool IsReady { get; protected set; }

        public override Guid ParentId
        {
            get
            {
                return _shortcutSource.ParentId;
            }
        }

        public override Guid ShortcutId
        {
            get
            {
                return _shortcutSource.Id;
            }
        }

        public override void BuildCache()
        {
            // An object that is not ready has no complete source pair, so the base cache work is
            // skipped.
            if (!IsReady)
            {
                return;
            }

            base.BuildCache();
        }

        public override void DropCache(bool restore = false)
        {
            // Same readiness guard as BuildCache, so dropping is a no-op until both sources are
            // set.
            if (!IsReady)
            {
                return;
            }

            base.DropCache(restore);
        }

        public override void InvalidateParent()
        {
            if (ProjectNode == null)
            {
                ProjectNode = BuildProjectNode();
                // A null Placement is replaced by an empty placement, so the update service always
                // gets a value.
                _updateDataService.AddOrUpdateNodes(new[] { ProjectNode }, _localOrigin, this.Placement ?? ModelPartPlacement.EmptyModelPartPlacement());
            }
            else if (_shortcutSource.ParentId != ProjectNode.ParentGuid)
            {
                // The existing node is moved to the shortcut's new parent, and the change is
                // reported instead of re-adding the node.
                ProjectNode.WithParentId(_shortcutSource.ParentId);
                _updateDataService.OnModelPartChanged(this);
            }
        }

        /// <summary>
        /// The watcher's type checks choose the path: a model-part type goes to the base, and a
        /// shortcut type replaces the shortcut. Any other type changes neither, but the readiness
        /// check below still runs.
        /// </summary>
        public override void SetSource(IDataObject source, bool invalidateParent = true)
        {
            if (_watcher.IsModelPartType(source.Type))
            {
                base.SetSource(source, invalidateParent);
            }
            else if (_watcher.IsShortcutType(source.Type))
            {
                _shortcutSource = source;

                if (invalidateParent)
                {
                    InvalidateParent();
                }
            }

            if (Source != null && _shortcutSource != null)
            {
                IsReady = true;
            }
        }

        /// <summary>
        /// Transformations are stored on the shortcut object, not on the model part it points to.
        /// </summary>
        protected override IDataObject GetTransformationStorageDataObject()
        {
            return _shortcutSource;
        }
    }
}
