using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    public abstract class UpdateDatabaseScript
    {
        public abstract long Version { get; }

        /// <summary>
        /// The script body is followed by setting user_version to Version, so the version is
        /// recorded only as part of running this text.
        /// </summary>
        public string UpdateScript
        {
            get
            {
                return Script + Environment.NewLine +
                       $@"PRAGMA user_version = {Version};";
            }
        }

        protected virtual string Script 
        { 
            get
            {
                return string.Empty;
            }
        }

        public virtual void PreUpdate(SQLiteConnection connection)
        {
            
        }

        public virtual void PostUpdate(SQLiteConnection connection)
        {

        }
    }

    public static partial class UpdateDatabaseScriptExtensions
    {
        /// <summary>
        /// Runs only PreUpdate on a new instance. UpdateScript and PostUpdate are not executed, and
        /// user_version is not set.
        /// </summary>
        public static void PreUpdateStatic<T>(this SQLiteConnection connection) where T : UpdateDatabaseScript, new()
        {
            var script = new T();
            script.PreUpdate(connection);
        }
    }
}
