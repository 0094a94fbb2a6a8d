using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.LocalStorage.WinAPI
{
    public class HardLinkWrapper : IDisposable
    {
        private readonly string _hardlinkFilePath;
        private readonly bool _linkCreated;

        private HardLinkWrapper(string hardlinkFilePath, string filePath)
        {
            _hardlinkFilePath = hardlinkFilePath;
            // A failed link surfaces only later, when the link path is opened; the result of
            // CreateHardLink is kept so that only a link created here is removed on dispose.
            _linkCreated = Kernel32.CreateHardLink(hardlinkFilePath, filePath, IntPtr.Zero);
        }

        /// <summary>
        /// Creates the hard link at hardlinkPath pointing to filePath, and removes the link when
        /// the returned object is disposed.
        /// </summary>
        public static IDisposable Create(string hardlinkPath, string filePath)
        {
            return new HardLinkWrapper(hardlinkPath, filePath);
        }

        public void Dispose()
        {
            // Any error while deleting the link is swallowed, so Dispose never throws.
            try
            {
                if(_linkCreated && File.Exists(_hardlinkFilePath))
                {
                    File.Delete(_hardlinkFilePath);    
                }                
            }
            catch
            {

            }
        }

        private static class Kernel32
        {
            [DllImport("Kernel32.dll", CharSet = CharSet.Unicode)]
            public static extern bool CreateHardLink(
                string lpFileName,
                string lpExistingFileName,
                IntPtr lpSecurityAttributes);
        }

    }
}
