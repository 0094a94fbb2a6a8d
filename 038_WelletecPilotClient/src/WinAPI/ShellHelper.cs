/*
 * Tells the Windows shell that an item was created, deleted, changed or had its attributes
 * changed, given a path relative to the pilot storage. Each public method picks one event id and
 * passes through Notify, which first resolves the path to an absolute one using the storage info
 * supplied at construction.
 */
using System;
using System.Runtime.InteropServices;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.Client.WinAPI
{
    public class ShellHelper
    {
        private readonly IPilotStorageInfo _pilotStorageInfo;

        public ShellHelper(IPilotStorageInfo pilotStorageInfo)
        {
            _pilotStorageInfo = pilotStorageInfo;
        }

        /// <summary>
        /// The path is copied to unmanaged UTF-16 memory to match ShcnfPathw; ShcnfFlush makes
        /// SHChangeNotify return only after the notification is handled, so the buffer can be freed
        /// right after the call.
        /// </summary>
        private void Notify(string path, Shell32.HChangeNotifyEventId eventId)
        {
            var stringHGlobal = Marshal.StringToHGlobalUni(GetAbsolutePath(path));
            Shell32.SHChangeNotify(eventId, Shell32.HChangeNotifyFlags.ShcnfPathw | Shell32.HChangeNotifyFlags.ShcnfFlush, stringHGlobal, IntPtr.Zero);
            Marshal.FreeHGlobal(stringHGlobal);
        }

        private string GetAbsolutePath(string relativePath)
        {
            return PathConverter.GetAbsolutePath(relativePath, _pilotStorageInfo);
        }

        public void FileAdded(string path)
        {
            Notify(path, Shell32.HChangeNotifyEventId.ShcneCreate);
        }

        public void FileRemoved(string path)
        {
            Notify(path, Shell32.HChangeNotifyEventId.ShcneDelete);
        }

        public void FileEdited(string path)
        {
            Notify(path, Shell32.HChangeNotifyEventId.ShcneUpdateitem);
        }

        public void DirectoryAdded(string path)
        {
            Notify(path, Shell32.HChangeNotifyEventId.ShcneMkdir);
        }

        public void DirectoryRemoved(string path)
        {
            Notify(path, Shell32.HChangeNotifyEventId.ShcneRmdir);
        }

        /// <summary>
        /// Item state changes are reported as attribute changes.
        /// </summary>
        public void OnItemStateChanged(string path)
        {
            Notify(path, Shell32.HChangeNotifyEventId.ShcneAttributes);
        }
    }
}
