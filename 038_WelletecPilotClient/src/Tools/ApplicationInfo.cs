using System.Windows.Media;

namespace Welletec.Pilot.Client.Tools
{
    /// <summary>
    /// Информация о приложении, которое необходимо запустить для открытия файлов. 
    /// </summary>
    public class ApplicationInfo
    {
        /// <summary>
        /// Расширение файла которой необходимо открывать с помощью данного приложения
        /// </summary>
        public string FileExtension { get; set; }

        /// <summary>
        /// Имя приложения
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Команда для запуска приложения
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// Путь к запускаемому приложению
        /// </summary>
        public string Executable { get; set; }
        /// <summary>
        /// DDE сервер для взаимодействия с запускаемым приложением
        /// </summary>
        public string DdeName { get; set; }
        /// <summary>
        /// Тема для DDE сервера
        /// </summary>
        public string DdeTopic { get; set; }
        /// <summary>
        /// Команда для DDE сервера
        /// </summary>
        public string DdeCommand { get; set; }
        /// <summary>
        /// Иконка запускаемого приложения
        /// </summary>
        public ImageSource ImageSource { get; set; }
    }
}
