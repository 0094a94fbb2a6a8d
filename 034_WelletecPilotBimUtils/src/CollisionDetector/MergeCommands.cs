/*
 * Builds the attach-and-copy SQL used when source and target journals share a schema version. The
 * batch attaches the source as toMerge and copies rows inside BEGIN/COMMIT with insert or replace,
 * so rows that clash on a unique key are overwritten by the source's rows. It then detaches the
 * source. SELECT * requires identical column layouts, which is why DatabaseMerger runs this batch
 * only for matching versions.
 */
using Welletec.Pilot.BimUtils.Database;
using System.Data.SQLite;
using System.Linq;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    internal static class MergeCommands
    {
        public static SQLiteCommand GetMergeCommand(SQLiteConnection connection, long version)
        {
            switch (version)
            {
                case 0:
                case 1:
                    return GetMergeCommandV0(connection);               
                case 2:
                case 3:
                    return GetMergeCommandV2(connection);
                default:
                    return GetMergeCommandV2(connection);
            }
        }

        private static SQLiteCommand GetMergeCommandV0(SQLiteConnection connection)
        {
            return new SQLiteCommand(connection)
            {
                CommandText =
                    $"attach @toMergePath as toMerge; BEGIN; insert or replace into {DatabaseValues.CollissionsTableName} "
                    + $"select * from toMerge.{DatabaseValues.CollissionsTableName}; COMMIT; detach toMerge;"
            };
        }

        /// <summary>
        /// From version 2 on, the model part relation table is copied as well, so the merged
        /// collisions still find their relation rows when joined.
        /// </summary>
        private static SQLiteCommand GetMergeCommandV2(SQLiteConnection connection)
        {
            return new SQLiteCommand(connection)
            {
                CommandText =
                    $"attach @toMergePath as toMerge; BEGIN; insert or replace into {DatabaseValues.CollissionsTableName} "
                    + $"select * from toMerge.{DatabaseValues.CollissionsTableName}; " +
                    $"insert or replace into {DatabaseValues.ModelPartRelationTableName} " +
                    $"select * from toMerge.{DatabaseValues.ModelPartRelationTableName}; COMMIT; detach toMerge;"
            };
        }
    }
}
