using Welletec.Pilot.DataClasses;
using System;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    /// <summary>
    /// Each member's integer value comes from its position in the list. Inserting or reordering
    /// members changes the stored or logged values.
    /// </summary>
    public enum FileState
    {
        Ok,
        NotFound,
        InvalidChecksum,
        TablesCrossReferenceInconsistency,
        MissedInFaTable, //файл не найден в таблице file_archive
        FileArchiveNotFoundByRefInMediatorTable, // при проверке файлов, пришедших из таблицы file_mediator, не нашли генератор по пути
        FileFromMediatorTableIsNotFoundOnDisk, // при проверке файлов, пришедших из таблицы file_mediator, по пути из генератора не найден файл на диске
        CopyFailure,
        ReferencedObjectMissesMediatorFile, // есть ссылка на объект, но не найдена запись в file_mediator
        ReferencedObjectIsMissesInMediator, // запись в файл медиаторе есть, но не нашлось объекта по этой ссылке
        UnableToOpenFile // файл не удалось открыть из-за ошибки доступа
    }

    /// <summary>
    /// A long-running check or migration of a database's file archive. Progress is exposed through
    /// the counters while it runs.
    /// </summary>
    public interface IFileArchiveOperation
    {
        DateTime StartTime { get; }

        FileArchiveCheckOperationState State { get; }

        FileArchiveMigrationDiagnostics MismatchDiagnostics { get; }

        string Stage { get; }

        /// <summary>
        /// Progress is CheckedCount out of TotalCount. For example, 250 of 1000 means 25% done.
        /// </summary>
        long CheckedCount { get; }

        long TotalCount { get; }

        long ErrorsCount { get; }

        Exception Error { get; }

        /// <summary>
        /// Path of the file that receives this operation's log, where results are written.
        /// </summary>
        string ResultFilePath { get; }

        bool HasErrors { get; }

        /// <summary>
        /// Asks the running operation to stop.
        /// </summary>
        void Stop();
    }

    /// <summary>
    /// A migration adds a byte total and a count of matched files to the progress data.
    /// </summary>
    public interface IFileArchiveMigrationOperation : IFileArchiveOperation
    {
        long TotalSize { get; }

        long MatchedCount { get; }
    }
}
