/*
 * Stands for a stored object as a hidden, nameless file item whose times are DateTime.MinValue.
 * Its setters, download, replace and notification overrides do nothing, and every result-returning
 * file operation returns a new FileOperationResult. The constructor adds a subscription for the
 * item's own object id on top of the general subscription made by the base class. When a Changed
 * notification arrives, Invalidate hands the item to the parent's ReloadSecretItem instead of
 * recomputing visibility and name itself.
 */
using System;
using Welletec.Pilot.Client.PilotStorage.Tools.GroupOperationResult;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.PilotStorage.VirtualFileSystem
{
	public class SecretItem : StoredProjectItem
	{
		public SecretItem(IObject storageItem, IVDriveProjectionsRepository repository, IPilotStorage storage, IProjectItemStateChangedNotifier itemStateChangedNotifier, IStorageSettings settings, IFileStorage fileStorage)
			: base(storageItem, repository, storage, itemStateChangedNotifier, settings, fileStorage)
		{
			// Subscribes specifically to this object's id so its changes reach Notify.
			repository.Subscribe(new[] { storageItem.Id }, this);
		}

		protected override void Invalidate()
		{
			// Replaces the base visibility-and-name refresh; the parent decides how to reload the
			// item.
			Parent.ReloadSecretItem(this);
		}

		public override bool IsDirectory
		{
			get { return false; }
		}

		public override bool IsHidden
		{
			get { return true; }
		}

		/// <summary>
		/// With no desired name, Name resolves only to whatever name the parent holds for this
		/// child, or null.
		/// </summary>
		public override string GetDesiredName()
		{
			return null;
		}

		public override DateTime LastAccessTime
		{
			get { return DateTime.MinValue; }
		}

		public override DateTime LastWriteTime
		{
			get { return DateTime.MinValue;}
		}

		public override DateTime CreationTime
		{
			get { return DateTime.MinValue; }
		}

		/// <summary>
		/// Replacing content is ignored for this item.
		/// </summary>
		public override void ReplaceWith(ProjectItem item)
		{
		}

		public override FileOperationResult Revert(bool forcibly)
		{
			return new FileOperationResult();
		}

		public override void Download()
		{
		}

		public override void SetIsHidden(bool value)
		{
		}

		public override void SetCreationTime(DateTime creation)
		{
		}

		public override void SetLastAccessTime(DateTime accessed)
		{
		}

		public override void SetLastWriteTime(DateTime modifed)
		{
		}

		public override FileOperationResult Discard(bool forcibly)
		{
			return new FileOperationResult();
		}

		public override FileOperationResult GetLatestVersion(bool forcibly)
		{
			return new FileOperationResult();
		}

		public override FileOperationResult GetVersionByFileId(Guid fileId, bool forcibly)
		{
			return new FileOperationResult();
		}

		public override FileOperationResult GetVersionBySnapshotDateTime(DateTime snapshotCreatedDateTime, bool forcibly)
		{
			return new FileOperationResult();
		}

		/// <summary>
		/// Added, removed and changed notifications are swallowed, so this item raises no change
		/// notices of its own.
		/// </summary>
		protected internal override void NotifyAdded(NotificationTrigger trigger)
		{
		}

		protected internal override void NotifyRemoved(NotificationTrigger trigger)
		{
		}

		protected internal override void NotifyChanged(NotificationTrigger trigger)
		{
		}
	}
}
