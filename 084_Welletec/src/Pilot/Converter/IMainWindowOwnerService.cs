using System.Windows;

namespace Welletec.Pilot.Converter
{
    /// <summary>
    /// Makes the host application's window the owner of the converter's window.
    /// </summary>
    public interface IMainWindowOwnerService
    {
        void SetOwner(Window window);
    }
}
