using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Controls.Windows
{
    /// <summary>
    /// Описывает объект, заголовок которого (значок, текст и версия) может изменить его содержимое,
    /// например вкладку, в которой показан просмотр.
    /// </summary>
    public interface ITitleChangeProvider
    {
        void ChangeTitle(ImageSource icon, string title, string version);
    }
}
