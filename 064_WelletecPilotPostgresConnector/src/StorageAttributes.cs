using System;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Marks a class as the reader of the configuration database for the given engine.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class SimpleServerReaderAttribute : Attribute
    {
        public SimpleServerReaderAttribute(DatabaseType databaseType)
        {
            DatabaseType = databaseType;
        }

        public DatabaseType DatabaseType { get; }
    }

    /// <summary>
    /// Marks a class as the writer of the configuration database for the given engine.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class SimpleServerWriterAttribute : Attribute
    {
        public SimpleServerWriterAttribute(DatabaseType databaseType)
        {
            DatabaseType = databaseType;
        }

        public DatabaseType DatabaseType { get; }
    }

    /// <summary>
    /// Marks a class as the message storage reader for the given engine.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class MessageServerReaderAttribute : Attribute
    {
        public MessageServerReaderAttribute(DatabaseType databaseType)
        {
            DatabaseType = databaseType;
        }

        public DatabaseType DatabaseType { get; }
    }

    /// <summary>
    /// Marks a class as the message storage writer for the given engine.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class MessageServerWriterAttribute : Attribute
    {
        public MessageServerWriterAttribute(DatabaseType databaseType)
        {
            DatabaseType = databaseType;
        }

        public DatabaseType DatabaseType { get; }
    }

    /// <summary>
    /// Marks a class as the message storage pool for the given engine.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class MessageServerPoolAttribute : Attribute
    {
        public MessageServerPoolAttribute(DatabaseType databaseType)
        {
            DatabaseType = databaseType;
        }

        public DatabaseType DatabaseType { get; }
    }
}
