using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.XpsRender.TileRender
{
    // Tesseract принимает путь к данным, только если тот состоит из символов ASCII (и без запятых).
    // Папка с данными иногда расположена в русском каталоге (например, %ProgramData%),
    // из-за чего OCR молча ничего не распознаёт.
    // Поэтому берём короткое имя этой папки (8.3), если оно хранит только ASCII-символы,
    // а если и оно недоступно, то копию папки кладём в общий каталог данных программ, если его путь годится.
    public static class OcrDataDirectory
    {
        private const string SAFE_FOLDER_NAME = "Welletec.Pilot.Ocr";

        private static readonly Dictionary<string, string> _prepared =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly object _lock = new object();

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetShortPathName(string longPath, System.Text.StringBuilder shortPath, int bufferSize);

        /// <summary>
        /// Returns a path the recognizer can read: the input itself if it is already ASCII without
        /// commas, otherwise a short name or a copy. Null or empty input comes back unchanged.
        /// </summary>
        public static string Prepare(string dataDirectory)
        {
            if (string.IsNullOrEmpty(dataDirectory) || IsReadableByTesseract(dataDirectory))
                return dataDirectory;

            lock (_lock)
            {
                // Results are cached per path, case-insensitively, so the copy is done at most
                // once per process.
                if (_prepared.TryGetValue(dataDirectory, out var result))
                    return result;

                // Не добившись успеха, запоминаем исходный путь, чтобы не пробовать каждый раз
                result = GetShortPath(dataDirectory) ?? CopyToSafePlace(dataDirectory) ?? dataDirectory;
                _prepared.Add(dataDirectory, result);
                return result;
            }
        }

        private static bool IsReadableByTesseract(string path)
        {
            // Only ASCII characters other than the comma are accepted.
            return path.All(symbol => symbol < 128 && symbol != ',');
        }

        private static string GetShortPath(string path)
        {
            if (!Directory.Exists(path))
                return null;

            var shortPath = new System.Text.StringBuilder(260);
            var length = GetShortPathName(path, shortPath, shortPath.Capacity);
            // A zero return means failure; a value above the capacity means the buffer of 260
            // chars was too small.
            if (length == 0 || length > shortPath.Capacity)
                return null;

            var result = shortPath.ToString();
            // Если коротких имён на томе не создают, функция возвращает то же длинное имя
            return IsReadableByTesseract(result) ? result : null;
        }

        private static string CopyToSafePlace(string dataDirectory)
        {
            if (!Directory.Exists(dataDirectory))
                return null;

            try
            {
                // For example, a data folder "tessdata" goes to
                // <CommonApplicationData>\Welletec.Pilot.Ocr\tessdata.
                var safeDirectory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    SAFE_FOLDER_NAME,
                    Path.GetFileName(dataDirectory));

                // На неанглийской Windows уже и %ProgramData% содержит кириллицу
                if (!IsReadableByTesseract(safeDirectory))
                    return null;

                Directory.CreateDirectory(safeDirectory);

                // Only top-level files are copied; subfolders are not.
                foreach (var file in Directory.GetFiles(dataDirectory))
                {
                    var copy = Path.Combine(safeDirectory, Path.GetFileName(file));
                    // Копируем, только если файла с тем же размером и датой изменения ещё нет на месте
                    if (!IsSameFile(file, copy))
                        File.Copy(file, copy, overwrite: true);
                }

                return safeDirectory;
            }
            catch (Exception)
            {
                // Any IO failure falls back to the next option in Prepare.
                return null;
            }
        }

        private static bool IsSameFile(string file, string copy)
        {
            var source = new FileInfo(file);
            var destination = new FileInfo(copy);
            return destination.Exists &&
                   destination.Length == source.Length &&
                   destination.LastWriteTimeUtc == source.LastWriteTimeUtc;
        }
    }
}
