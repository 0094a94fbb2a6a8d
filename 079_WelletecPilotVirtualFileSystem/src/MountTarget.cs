namespace Welletec.Pilot.VirtualFileSystem
{
    /// <summary>
    /// Root of the drive tree where a mounted object is placed.
    /// </summary>
    public enum MountTarget
    {
        /// <summary>
        /// Смонтировать в корень
        /// </summary>
        DiskRoot,

        /// <summary>
        /// Смонтировать в корень рабочего каталога
        /// </summary>
        Workfolder,
        
        /// <summary>
        /// Смонтировать в корень "Избранное"
        /// </summary>
        AvailableForMeFolder,
        // Named by the desktop client (038).
        Document,
        DCS,
        View,
        Storage,
        EcmLibrary,
        Flatten
    }
}
