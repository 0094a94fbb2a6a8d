/*
 * Lists the distinct properties stored in a SQLite model index, each as a category, name and data
 * type. It runs one query over the property values table and caches the rows. The two selection
 * methods each fill their own hash-set cache under a shared lock, query only while the connection
 * is open, and return the cache set itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Bim.Search.SDK.ModelProperties;
using Welletec.Pilot.Bim.Search.SDK.Serialization;

namespace Welletec.Pilot.Bim.Search.SDK.SqlReaders
{
    public class PropertiesSelector
    {
        /// <summary>
        /// The CASE checks value columns in a fixed order, so a row with several non-null columns
        /// takes the first match. The codes are cast straight to PropertyDataType and must stay in
        /// step with that enum's numeric values. DISTINCT removes repeated category, name and type
        /// triples.
        /// </summary>
        private const string SELECT_PROPERTIES_SQL = @"SELECT DISTINCT
                                                           c.category,
                                                           n.name,
                                                        CASE
                                                            WHEN pv.string IS NOT NULL THEN 0
                                                            WHEN pv.boolean IS NOT NULL THEN 2
                                                            WHEN pv.long IS NOT NULL THEN 4
                                                            WHEN pv.double IS NOT NULL THEN 5
                                                            WHEN pv.datetime IS NOT NULL THEN 6
                                                            WHEN pv.guid IS NOT NULL THEN 7
                                                            WHEN pv.is_empty = '1' THEN 8
                                                        END AS dataType
                                                    FROM property_values pv
                                                    JOIN names n ON pv.name_id = n.id
                                                    JOIN categories c ON pv.category_id = c.id";

        private readonly SQLiteConnection _connection;
        /// <summary>
        /// Both selection methods share this one lock, so only one query runs at a time on the
        /// connection.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// Duplicates are dropped through SearchProperty's equality. The set is handed out directly
        /// as the result.
        /// </summary>
        private readonly HashSet<SearchProperty> _propertiesCache = new HashSet<SearchProperty>();
        private readonly HashSet<ModelSearchProperty> _modelPropertiesCache = new HashSet<ModelSearchProperty>();

        /// <summary>
        /// The connection is only stored, not opened or disposed, so the caller controls its
        /// lifetime.
        /// </summary>
        public PropertiesSelector(SQLiteConnection connection)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        private SQLiteCommand CreateCommand()
        {
            SQLiteCommand cmd = _connection.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = SELECT_PROPERTIES_SQL;
            return cmd;
        }

        /// <summary>
        /// A disposed connection counts as closed instead of throwing.
        /// </summary>
        private bool IsConnectionOpen()
        {
            try
            {
                return _connection.State == ConnectionState.Open;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// The query runs only while the cache is empty. A closed connection returns the empty
        /// cache without querying, and an empty result lets the query run again on the next call.
        /// </summary>
        [Obsolete]
        public IReadOnlyCollection<SearchProperty> Select()
        {
            lock (_locker)
            {
                if (_propertiesCache.Any()) return _propertiesCache;
                if(!IsConnectionOpen()) return _propertiesCache;
                using (SQLiteCommand cmd = CreateCommand())
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        while (rdr.Read())
                        {
                            string propertyName = (string)rdr["name"];
                            string categoryName = (string)rdr["category"];
                            // The SQL integer is converted before the cast because SQLite may
                            // return it as a 64-bit value.
                            var dataType = (PropertyDataType)Convert.ToInt32(rdr["dataType"]);
                            _propertiesCache.Add(new SearchProperty(propertyName, categoryName, dataType));
                        }

                return _propertiesCache;
            }
        }

        /// <summary>
        /// Same flow as Select, but it builds ModelSearchProperty items in a separate cache, so
        /// each method runs the query on its own first call.
        /// </summary>
        public IReadOnlyCollection<ModelSearchProperty> SelectProperties()
        {
            lock (_locker)
            {
                if (_modelPropertiesCache.Any()) return _modelPropertiesCache;
                if(!IsConnectionOpen()) return _modelPropertiesCache;
                using (SQLiteCommand cmd = CreateCommand())
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        while (rdr.Read())
                        {
                            string propertyName = (string)rdr["name"];
                            string categoryName = (string)rdr["category"];
                            var dataType = (PropertyDataType)Convert.ToInt32(rdr["dataType"]);
                            _modelPropertiesCache.Add(new ModelSearchProperty(propertyName, categoryName, dataType));
                        }

                return _modelPropertiesCache;
            }
        }
    }
}
