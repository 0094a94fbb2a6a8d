using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Welletec.Pilot.Bim.Search.SDK.Services
{
    public static class SearchIndexReaderService
    {
        /// <summary>
        /// Перед открытием индекса поиска убедитесь, что разархивировали открываемый индекс!!
        /// </summary>
        /// <param name="modelPartsIndexBmFiles">Содержит ID модельных частей и пути к соответствующим индексам.</param>
        /// <returns></returns>
        public static Searchers.IModelSearchIndexReader GetSearchIndexService(Dictionary<Guid, string> modelPartsIndexBmFiles)
        {
            // Each entry adds one index keyed by its model part id. The paths must point to files
            // already unpacked with ExtractBmIndexesIntoFile.
            var indexService = new Searchers.ModelSearchIndexReader();
            foreach (var modelPartIndexFile in modelPartsIndexBmFiles)
            {
                indexService.AddIndex(modelPartIndexFile.Key, modelPartIndexFile.Value);
            }

            return indexService;
        }

        /// <summary>
        /// Распаковывает zip-архив по переданному пути и извлекает файл для работы с индексом./>
        /// </summary>
        /// <param name="zippedIndexBmFilePath">Путь до zip-архива.</param>
        /// <param name="extractIntoFilePath">Путь по которому должен быть извлечен файл с индексом из архива.</param>
        public static void ExtractBmIndexesIntoFile(string zippedIndexBmFilePath, string extractIntoFilePath)
        {
            // The archive file is opened read-only and closed once extraction finishes.
            using (var zippedIndexs = File.OpenRead(zippedIndexBmFilePath))
            {
                ExtractBmIndexesIntoFile(zippedIndexs, extractIntoFilePath);
            }
        }

        /// <summary>
        /// Распаковывает данные из переданного потока как zip-архив и извлекает файл для работы с индексом./>
        /// </summary>
        /// <param name="zippedIndexStream">Поток данных с архивированным индексом.</param>
        /// <param name="extractIntoFilePath">Путь по которому должен быть извлечен файл с индексом из архива.</param>
        public static void ExtractBmIndexesIntoFile(Stream zippedIndexStream, string extractIntoFilePath)
        {
            // ZipArchive disposes the passed stream along with itself, so the caller's stream is
            // closed after this call.
            using (var zippedIndexBmFile = new ZipArchive(zippedIndexStream, ZipArchiveMode.Read))
            {
                // FileMode.Create truncates any file already at the target path.
                foreach (var entry in zippedIndexBmFile.Entries)
                using (var innerZipStream = entry.Open())
                using (var stream = new FileStream(extractIntoFilePath, FileMode.Create, FileAccess.Write))
                {
                    innerZipStream.CopyTo(stream);
                }
            }
        }
    }
}
