/*
 * Guesses which file a print job came from by matching the job name against candidate file paths.
 * If the job name contains text that the path pattern matches, the first match is compared with
 * the candidates. Failing that, it is compared with the files in that path's directory. Otherwise
 * the job name is compared with the candidates' bare file names. GetPrintFilenameIndex does the
 * matching in three rounds (exact, containment, then overlap of names without extension) and gives
 * -1 whenever the outcome would be ambiguous.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.Client.AutoImport.DocumentTrackers
{
    internal class DetectSourceFile
    {
        private const string MAGIC_REGEX = @"(([a-zA-Z]:|\\\\\w[ \w\.+\W+]*)(\\\w[ \w\.+\W+]*|\\%[ \w\.+\W+]+%+)+|%[ \w\.+\W]+%(\\\w[ \w\.+\W+]*|\\%[ \w\.+\W+]+%+)*)";

        /// <summary>
        /// Returns true with exactMatch set to a full path, or false with exactMatch left empty.
        /// Candidates whose file name TempFileDetector reports as a temp file are dropped first.
        /// </summary>
        public bool SearchPrintedFileName(string jobName, IEnumerable<string> fileNames, out string exactMatch)
        {
            exactMatch = string.Empty;
            int exactMatchIndex;
            var nonTempFiles = fileNames.Where(n => !TempFileDetector.IsHardcodedTempFileName(Path.GetFileName(n))).ToList();
            // Если в имени задания есть полный путь - пытаемся найти файл по полному пути
            var matches = Regex.Matches(jobName, MAGIC_REGEX);
            if (matches.Count > 0)
            {
                // Ожидаем один путь
                var match = matches[0].Value;
                // Here the matched path is compared with full candidate paths, so only a full path
                // can equal or be contained in it.
                exactMatchIndex = GetPrintFilenameIndex(match, nonTempFiles);
                if (exactMatchIndex != -1)
                {
                    exactMatch = nonTempFiles[exactMatchIndex];
                    return true;
                }

                // Если не нашли по полному пути - пробуем поискать в папке
                var tempCollection = SafeGetFiles(match).ToList();
                exactMatchIndex = GetPrintFilenameIndex(match, tempCollection);
                if (exactMatchIndex == -1)
                {
                    return false;
                }
                exactMatch = tempCollection[exactMatchIndex];
                return true;
            }

            // Если полного пути нет - работаем по имени файла
            var patterns = nonTempFiles.Select(f => Path.GetFileName(f)).ToList();
            exactMatchIndex = GetPrintFilenameIndex(jobName, patterns);
            if (exactMatchIndex == -1)
            {
                return false;
            }

            exactMatch = nonTempFiles[exactMatchIndex];
            return true;
        }

        /// <summary>
        /// Works in three rounds. For job "report.docx - Word" with files [report.docx, plan.docx],
        /// there is no exact hit, but only "report.docx" is contained in the title, so the result
        /// is 0. Two contained names give -1 at once, without trying the third round.
        /// </summary>
        private int GetPrintFilenameIndex(string jobName, List<string> fileNames)
        {
            // Full match
            var index = fileNames.IndexOf(jobName);
            if (index != -1)
            {
                return index;
            }

            // Try partial match (entry of full name in title or entry of title in full name)
            var matchingEntries = fileNames.Select((x, i) => new { Index = i, FileName = x }).Where(x => jobName.Contains(x.FileName)).ToList();
            if (matchingEntries.Count == 1)
            {
                return matchingEntries[0].Index;
            }
            if (matchingEntries.Count > 1)
            {
                return -1;
            }

            // Try enumerate files and match 
            var shortJobName = GetFileNameWithoutExtension(jobName);
            // Names without extension are compared both ways, grouped by length, and the longest
            // group wins. For job "report" with files report_v2.docx and rep.docx, the lengths are
            // 9 and 3, and the single entry of length 9 gives index 0.
            var overlappingFiles = fileNames.Select((x, i) => new { Index = i, ShortFileName = GetFileNameWithoutExtension(x) })
                .Where(x => x.ShortFileName.Contains(shortJobName) || shortJobName.Contains(x.ShortFileName))
                .GroupBy(x => x.ShortFileName.Length)
                .OrderByDescending(x => x.Key).ToList();

            if (!overlappingFiles.Any())
            {
                return -1;
            }

            // Finding group with max file name length
            var candidates = overlappingFiles.First().ToList();
            // A tie between equally long overlapping names is treated as no match.
            if (candidates.Count != 1)
            {
                return -1;
            }

            return candidates[0].Index;
        }

        /// <summary>
        /// Any exception, or a path with no existing directory part, gives an empty sequence
        /// instead of an error.
        /// </summary>
        private static IEnumerable<string> SafeGetFiles(string match)
        {
            try
            {
                var fpath = Path.GetDirectoryName(match);
                if (string.IsNullOrEmpty(fpath) || !Directory.Exists(fpath))
                {
                    return Enumerable.Empty<string>();
                }
                var diArr = new DirectoryInfo(fpath).GetFiles();
                return diArr.Where(x => !TempFileDetector.IsHardcodedTempFileName(x.Name)).Select(x => x.FullName).ToArray();
            }
            catch (Exception)
            {
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// If the framework rejects the path, the input is returned unchanged, so the comparison
        /// still runs on the raw text.
        /// </summary>
        private static string GetFileNameWithoutExtension(string filePath)
        {
            try
            {
                return Path.GetFileNameWithoutExtension(filePath);
            }
            catch
            {
                return filePath;
            }
        }
    }
}
