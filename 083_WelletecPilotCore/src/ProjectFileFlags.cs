using System;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Типы файлов в проекте
    /// </summary>
    [Flags]
    public enum ProjectFileFlags : byte
    {
        /// <summary>
        /// Zero means no flags set; Flags enums need it for cleared state.
        /// </summary>
        None = 0,
        /// <summary>
        /// Файл заблокирован
        /// </summary>
        Locked = 1,
    }
}
