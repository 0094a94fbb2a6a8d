using System;
using System.IO;

namespace Welletec.Pilot.ThreeDStorageLinux.Tools
{
    /// <summary>
    /// Opens the client's own assets (its images) by their path in the client's assembly.
    /// </summary>
    public static class AssetLoader
    {
        private const string AssetsRoot = "avares://Welletec.Pilot.ThreeDStorageLinux/";

        public static Stream LoadStream(string path)
        {
            return Avalonia.Platform.AssetLoader.Open(new Uri(AssetsRoot + path.TrimStart('/')));
        }
    }
}
