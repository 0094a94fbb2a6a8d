using System;
using System.IO;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    public interface IFileItem : IItem
    {
        Stream GetStream();

        long Size { get; }

        string Name { get; }

        string FullPath { get; }

        void SetIsHidden(bool value);

        void SetCreationTime(DateTime creation);

        void SetLastAccessTime(DateTime accessed);

        void SetLastWriteTime(DateTime modifed);

        void Delete();

        /// <summary>
        /// Reflects the handles tracked by OpenHandle and CloseHandle.
        /// </summary>
        bool IsOpened { get; }

        /// <summary>
        /// Returns false when no open id is held; the out values are then not meaningful.
        /// </summary>
        bool TryGetOpenId(out long openId, out long openSequence);

        /// <summary>
        /// Отметить файл как открытый (в качестве аргумента выступает дескриптор файла)
        /// </summary>
        /// <param name="id">Дескриптор файла</param>
        void OpenHandle(long id);

        /// <summary>
        /// Отметить файл как закрытый (в качестве аргумента выступает дескриптор файла)
        /// </summary>
        /// <param name="id">Дескриптор файла</param>
        void CloseHandle(long id);

        /// <summary>
        /// Paired with DemandWriteAccess, which records the demand this property reports.
        /// </summary>
        bool WriteAccessDemanded { get; }

        void DemandWriteAccess();
    }
}
