/*
 * Represents a file item backed by a local file path rather than a repository object. Times, size
 * and the stream come straight from the file. Hiding, moving, renaming and deleting are handed to
 * the temporary-file storage, which returns the new path where the path changes. State and
 * children state are fixed at Temp, and notifications report an empty Guid together with the full
 * path. The extension class copies one file item's content over another's, which ReplaceWith
 * relies on.
 */
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.Settings;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.SDK;
using Pri.LongPath;
using System;
using System.IO;
using File = Pri.LongPath.File;
using FileInfo = Pri.LongPath.FileInfo;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
	public class TempFile : ProjectItem, IFileItem, IOpenedFileMonitorVisible
	{
		private string _filePath;
		private readonly Guid _id;
		private readonly ITempFileStorage _storage;
		private string _name;

		public TempFile(string filePath, string name, Guid id, ITempFileStorage storage, IProjectItemStateChangedNotifier itemStateChangedNotifier, IStorageSettings settings, IContextThreadDispatcher storageDispatcher)
			: base(itemStateChangedNotifier, settings, storageDispatcher)
		{
			_filePath = filePath;
			_id = id;
			_storage = storage;
			_name = name;
			// Runs after every field is assigned so the cached state and icon are computed on a
			// complete object.
			Initialized();
		}

		public Guid Id
		{
			get { return _id; }
		}

		public string FilePath
		{
			get { return _filePath; }
		}

		public void Close()
		{
		}

		/// <summary>
		/// Reads the file length from disk on each call.
		/// </summary>
		public long Size
		{
			get { return new FileInfo(_filePath).Length; }
		}

		public override string GetDesiredName()
		{
			return _name;
		}

		public override bool IsDirectory
		{
			get { return false; }
		}

		public override bool IsHidden
		{
			get { return _storage.GetIsHidden(this); }
		}

		public override bool IsReadOnly
		{
			get { return false; }
		}

		public override bool IsTempItem
		{
			get { return true; }
		}

		public override DateTime LastAccessTime
		{
			get { return File.GetLastAccessTimeUtc(_filePath); }
		}

		public override DateTime LastWriteTime
		{
			get { return File.GetLastWriteTimeUtc(_filePath); }
		}

		public override DateTime CreationTime
		{
			get { return File.GetCreationTimeUtc(_filePath); }
		}

		/// <summary>
		/// State is constant, so InvalidateState never finds a difference for this item unless the
		/// icon changes.
		/// </summary>
		protected override ProjectFileState CalculateState()
		{
			return ProjectFileState.Temp;
		}

		protected override ProjectFileState CalculateChildrenState()
		{
			return ProjectFileState.Temp;
		}

		/// <summary>
		/// Empty Guid marks the item as having no stored object; the path identifies it instead.
		/// </summary>
		public override void NotifyChanged(NotificationTrigger trigger)
		{
			_itemStateChangedNotifier.FileStateChanged(Guid.Empty, FullPath, State, trigger, Shown);
		}

		public override void NotifyAdded(NotificationTrigger trigger)
		{
			_itemStateChangedNotifier.FileAdded(Guid.Empty, FullPath, State, trigger, Shown);
		}

		public override void NotifyRemoved(NotificationTrigger trigger)
		{
			_itemStateChangedNotifier.FileRemoved(Guid.Empty, FullPath, trigger, Shown);
		}

		/// <summary>
		/// SetParent runs first, so Parent already refers to the new folder when InvalidateName is
		/// called; the path is taken from what the storage returns.
		/// </summary>
		public override void Move(string newName, IFolderItem oldParent, IFolderItem newParent)
		{
			SetParent(newParent);
			_filePath = _storage.Move(this, newName, oldParent, newParent);
			_name = newName;
			Parent.InvalidateName(this, true);
		}

		/// <summary>
		/// The storage decides the new path; the name is only updated after the storage call
		/// returns.
		/// </summary>
		public override void Rename(string newTitle)
		{
			_filePath = _storage.Rename(this, newTitle);
			_name = newTitle;
			Parent.InvalidateName(this, true);
		}


		/// <summary>
		/// OpenOrCreate yields an empty file if the path is missing, and the share flags let others
		/// read, write or delete while the stream is open.
		/// </summary>
		public Stream GetStream()
		{
			return File.Open(_filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
		}

		public override void Delete()
		{
			_storage.Delete(this, Parent);
		}

		/// <summary>
		/// The given item must implement IFileItem, otherwise the cast throws.
		/// </summary>
		public override void ReplaceWith(ProjectItem item)
		{
			((IFileItem)this).ReplaceFileWith((IFileItem)item);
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
			_storage.SetIsHidden(this, value);
		}

		public override void SetCreationTime(DateTime creation)
		{
			File.SetCreationTimeUtc(_filePath, creation);
		}

		public override void SetLastAccessTime(DateTime creation)
		{
			File.SetLastAccessTimeUtc(_filePath, creation);
		}

		public override void SetLastWriteTime(DateTime modifed)
		{
			File.SetLastWriteTimeUtc(_filePath, modifed);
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
	}

	static class ProjectItemExtentions
	{
		/// <summary>
		/// Both streams are rewound, then the current file is resized to the source length before
		/// copying, so a longer file is truncated. For example, copying a 10-byte source over a
		/// 50-byte file leaves exactly those 10 bytes.
		/// </summary>
		public static void ReplaceFileWith(this IFileItem file, IFileItem source)
		{
			if (file == null)
				throw new InvalidOperationException();

			using (var targetStream = source.GetStream())
			using (var currentStream = file.GetStream())
			{
				targetStream.Position = 0;
				currentStream.Position = 0;
				currentStream.SetLength(targetStream.Length);
				targetStream.CopyTo(currentStream);
			}
		}
	}
}
