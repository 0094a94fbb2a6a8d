namespace Welletec.Pilot.Client.PilotStorage
{
    /// <summary>
    /// Определяет точку монтирования хранилища
    /// </summary>
    public enum MountTarget
    {
        DiskRoot,   // Корень диска                 
        Workfolder  // В рабочую папку             
    }
}
