using System.Runtime.InteropServices;

namespace Welletec.Pilot.VirtualFileSystem.ShellServer
{
    /// <summary>
    /// Сервис, отвечающий за выдачу адреса сервера, обслуживающего контекстное меню
    /// </summary>
    [ComVisible(false)]
    public interface IPipeServerAddressProvider
    {
        /// <summary>
        /// Получает адрес сервера для указанного пути
        /// </summary>
        /// <param name="path">Путь файла и/или папки</param>
        /// <returns>Адрес сервера</returns>
        string GetAddress(string path);
    }
}
