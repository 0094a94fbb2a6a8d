using System;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Вспомогательный класс, расширяющий возможности AdminAccess:
    /// обеспечивает правило логического вывода (нормализация прав)
    /// и даёт удобные проверки флагов.
    /// Предоставляет API, аналогичный System.Enum.HasFlag.
    /// </summary>
    public static class AdminAccessExtensions
    {
        /// <summary>
        /// Having any one of these rights is enough to add ViewDatabases in Normalize, because the
        /// check uses HasAny rather than Has.
        /// </summary>
        private const AdminAccess DatabaseLevelAccess = AdminAccess.ManageDatabases |
                                                        AdminAccess.ViewDatabaseInfo |
                                                        AdminAccess.ManageDatabaseInfo |
                                                        AdminAccess.ViewConfiguration |
                                                        AdminAccess.EditConfiguration |
                                                        AdminAccess.ViewOrgStructure |
                                                        AdminAccess.EditOrgStructure |
                                                        AdminAccess.ViewUserActionJournal;

        // Табличные зависимости:
        //   В случае если право X присутствует, право Y также должно быть добавлено.
        private static readonly (AdminAccess, AdminAccess)[] Dependencies =
        {
            (AdminAccess.TerminateSessions, AdminAccess.ViewActiveSessions),
            (AdminAccess.EditConfiguration, AdminAccess.ViewConfiguration),
            (AdminAccess.EditOrgStructure, AdminAccess.ViewOrgStructure),
            (AdminAccess.ManageDatabaseInfo, AdminAccess.ViewDatabaseInfo)
        };

        /// <summary>Проверяет наличие <paramref name="required"/> флага в наборе <paramref name="access"/>.</summary>
        public static bool Has(this AdminAccess access, AdminAccess required) =>
            (access & required) == required;

        /// <summary>Возвращает <c>true</c>, если хотя бы один флаг из <paramref name="required"/> установлен в <paramref name="access"/>.</summary>
        public static bool HasAny(this AdminAccess access, AdminAccess required) =>
            (access & required) != 0;

        /// <summary>
        /// Проверяет, являются ли права <paramref name="access"/> подмножеством прав <paramref name="grantor"/>.
        /// Возвращает <c>true</c>, если каждый бит, установленный в <paramref name="access"/>, также установлен в <paramref name="grantor"/>.
        /// </summary>
        public static bool IsSubsetOf(this AdminAccess access, AdminAccess grantor) =>
            (access & ~grantor) == 0;

        /// <summary>
        /// Возвращает набор прав администратора, дополненный правами, неявно включёнными при предоставлении <paramref name="access"/>.
        /// Примеры правил:
        ///   * TerminateSessions неявно включает ViewActiveSessions
        ///   * EditConfiguration неявно включает ViewConfiguration
        ///   * При любых правах уровня базы данных неявно включается ViewDatabases
        /// </summary>
        /// <returns>
        /// Расширенный <see cref="AdminAccess"/>, содержащий все исходные и неявные права.
        /// </returns>
        public static AdminAccess Normalize(this AdminAccess access)
        {
            // Rights are only ever added, never removed, so the set can only grow and the loop
            // always stops. The last pass is the one that changes nothing.
            AdminAccess previous;
            // Добавляем зависимые права, пока набор меняется
            do
            {
                // Compared after the pass. Any change forces another pass, so an added right can
                // still trigger a rule listed before it.
                previous = access;

                // Each pair (source, implied) adds the implied right whenever the full source
                // right is present. The entries can be in any order because the outer loop repeats
                // until nothing changes.
                foreach (var (sourceFlag, impliedFlag) in Dependencies)
                {
                    // Has needs every bit of sourceFlag to be set. A zero sourceFlag would always
                    // match.
                    if (access.Has(sourceFlag))
                        access |= impliedFlag;
                }

                // любой уровень БД -> VIEW_DATABASES
                if (access.HasAny(DatabaseLevelAccess))
                    access |= AdminAccess.ViewDatabases;
            }
            while (access != previous);

            // For example, EditConfiguration alone gains ViewConfiguration from the table and
            // ViewDatabases from the database-level rule. Calling Normalize again on the result
            // returns the same value.
            return access;
        }
    }
}
