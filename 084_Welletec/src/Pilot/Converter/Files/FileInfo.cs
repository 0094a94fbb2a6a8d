namespace Welletec.Pilot.Converter.Files
{
    using Welletec.Pilot.DataClasses;

    /// <summary>
    /// Информация о файле
    /// </summary>
    internal class FileInfo
    {
        /// <summary>
        /// Создание файла на основе полного пути
        /// </summary>
        /// <param name="filename">Полный путь к файлу</param>
        /// <param name="md5">Хэш файла</param>
        public FileInfo(string filename, string md5)
        {
            // Both the string hash and its parsed Md5 form are kept, so the same value is
            // available to code that needs either form.
            Filename = filename;
            Md5 = md5;
            // Parsing happens once, here in the constructor, so a null or malformed md5 fails at
            // construction rather than on first use.
            Md5New = md5.ToMd5Struct();
        }

        /// <summary>
        /// Имя файла
        /// </summary>
        public string Filename { get; }

        /// <summary>
        /// Хэш файла
        /// </summary>
        public string Md5 { get; }

        /// <summary>
        /// Хэш файла
        /// </summary>
        public Md5 Md5New { get; }
    }
}
