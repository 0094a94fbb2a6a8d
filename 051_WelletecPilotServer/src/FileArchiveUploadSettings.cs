using System.Xml.Serialization;

namespace Welletec.Pilot.Server
{
    public class FileArchiveUploadSettings
    {
        public FileArchiveUploadSettings()
        {
            // XmlSerializer calls this constructor first, so checking stays on when the attribute
            // is absent.
            CheckMd5 = true;
        }

        /// <summary>
        /// Проверять хэш файлов при загрузке.
        /// По умолчанию <see langword="true"/>
        /// </summary>
        [XmlAttribute]
        public bool CheckMd5 { get; set; }
    }
}
