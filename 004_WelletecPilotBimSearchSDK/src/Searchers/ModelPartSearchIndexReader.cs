/*
 * Opens one model part's search index, a SQLite database file, read-only, and answers raw SQL
 * queries against it with element GUIDs. The constructor checks the file, opens the connection and
 * loads the regex and Unicode extensions. Only then does it hand the open connection to a
 * PropertiesSelector, which shares it with every query. Search lazily creates one reusable
 * command, appends a row limit and binds GUID-looking substrings as parameters. It collects the
 * element_guid column into results stamped with this part's id. Dispose sets a flag and releases
 * the command and connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Welletec.Pilot.Bim.Search.SDK.ModelProperties;
using Welletec.Pilot.Bim.Search.SDK.SqlReaders;

namespace Welletec.Pilot.Bim.Search.SDK.Searchers
{
    public class ModelPartSearchIndexReader
    {
        private readonly Guid _modelPartId;
        private readonly SQLiteConnection _connection;
        private readonly PropertiesSelector _propertiesSelector;

        private SQLiteCommand _searchCommand;

        private bool _isDisposed;

        /// <summary>
        /// Throws FileNotFoundException before any connection object exists, so a missing file
        /// leaves nothing to release.
        /// </summary>
        public ModelPartSearchIndexReader(Guid modelPartId, string indexBmFile)
        {
            if (!File.Exists(indexBmFile))
            {
                throw new FileNotFoundException("Index data base file not found");
            }

            _modelPartId = modelPartId;
            _connection = new SQLiteConnection();
            Connect(indexBmFile);
            LoadRegexExtension();

            _propertiesSelector = new PropertiesSelector(_connection);
        }

        /// <summary>
        /// On any failure the connection is disposed and the error is rethrown as a SQLiteException
        /// carrying only the original message, so the constructor throws without leaving an open
        /// connection behind.
        /// </summary>
        private void Connect(string filePath)
        {
            try
            {
                var connectionStringBuilder = GetReaderConnectionStringBuilder(filePath);
                _connection.ConnectionString = connectionStringBuilder.ConnectionString;
                _connection.Open();
            }
            catch (Exception e)
            {
                _connection.Dispose();
                throw new SQLiteException(e.Message);
            }
        }

        private static SQLiteConnectionStringBuilder GetReaderConnectionStringBuilder(string dataSource)
        {
            return new SQLiteConnectionStringBuilder
            {
                ReadOnly = true,
                PageSize = 4096,
                CacheSize = 10000,
                SetDefaults = false,
                DataSource = dataSource
            };
        }

        /// <summary>
        /// Looks for the native libraries relative to the executing assembly's folder. Extension
        /// loading is switched on first because SQLite refuses to load extensions otherwise.
        /// </summary>
        private void LoadRegexExtension()
        {
            var assemblyLocation = Assembly.GetExecutingAssembly().Location;
            var currentDir = Path.GetDirectoryName(assemblyLocation);

            if (currentDir == null)
            {
                throw new IOException("Path " + assemblyLocation + " is incorrect");
            }

            _connection.EnableExtensions(true);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var regexFile = Path.Combine(currentDir, "SQLite.RegexExtension.dll");
                var unicodeFile = Path.Combine(currentDir, "SQLite.UnicodeExtension.dll");

                // Both files must sit beside the assembly to be used from there; if either is
                // missing, both are taken from the runtimes/win-x64/native folder with no further
                // existence check.
                if (File.Exists(regexFile) && File.Exists(unicodeFile))
                {
                    // The regex library is loaded through the explicit entry point
                    // sqlite3_regex_init, while the Unicode library uses its default entry point.
                    _connection.LoadExtension(regexFile, "sqlite3_regex_init");
                    _connection.LoadExtension(unicodeFile);
                }
                else
                {
                    regexFile = Path.Combine(currentDir, "runtimes", "win-x64", "native", "SQLite.RegexExtension.dll");
                    _connection.LoadExtension(regexFile, "sqlite3_regex_init");

                    unicodeFile = Path.Combine(currentDir, "runtimes", "win-x64", "native", "SQLite.UnicodeExtension.dll");
                    _connection.LoadExtension(unicodeFile);
                }

                return;
            }

            // On Linux the same scheme applies with the .so files and the linux-x64 folder; on any
            // other platform no extension is loaded and the method returns without error.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                var regexFile = Path.Combine(currentDir, "SQLite.RegexExtensionLib.so");
                var unicodeFile = Path.Combine(currentDir, "SQLite.UnicodeExtensionLib.so");

                if (File.Exists(regexFile) && File.Exists(unicodeFile))
                {
                    _connection.LoadExtension(regexFile, "sqlite3_regex_init");
                    _connection.LoadExtension(unicodeFile);
                }
                else
                {
                    regexFile = Path.Combine(currentDir, "runtimes", "linux-x64", "native", "SQLite.RegexExtensionLib.so");
                    _connection.LoadExtension(regexFile, "sqlite3_regex_init");

                    unicodeFile = Path.Combine(currentDir, "runtimes", "linux-x64", "native", "SQLite.UnicodeExtensionLib.so");
                    _connection.LoadExtension(unicodeFile);
                }
            }
        }

        /// <summary>
        /// queryText is a complete SQL statement that must select an element_guid column, and n is
        /// appended as its LIMIT. Null, empty or whitespace text throws ArgumentNullException.
        /// </summary>
        public IReadOnlyCollection<ModelSearchResult> Search(string queryText, int n = 10)
        {
            if (string.IsNullOrWhiteSpace(queryText))
            {
                throw new ArgumentNullException(nameof(queryText), "search query cannot be null");
            }

            if (_searchCommand == null)
            {
                InitSearchCommand();
            }

            // Example: "SELECT element_guid FROM t" with n = 10 becomes "SELECT element_guid FROM
            // t LIMIT 10".
            _searchCommand.CommandText = queryText + $" LIMIT {n}";
            // Matches 32 hex digits grouped 8-4-4-4-12, with optional hyphens and surrounding
            // braces. Each match becomes a Guid parameter named @ plus the matched text, so a
            // query referring to that name binds a real Guid value instead of text.
            var hexPattern = "(\\{){0,1}[0-9a-fA-F]{8}\\-{0,1}[0-9a-fA-F]{4}\\-{0,1}[0-9a-fA-F]{4}\\-{0,1}[0-9a-fA-F]{4}\\-{0,1}[0-9a-fA-F]{12}(\\}){0,1}";
            var match = Regex.Matches(queryText, @hexPattern);

            for (int i = 0; i < match.Count; i++)
            {
                if (match[i].Success)
                {
                    var guidParam = new SQLiteParameter(DbType.Guid)
                    {
                        ParameterName = "@" + match[i].Value,
                        Value = Guid.Parse(match[i].Value)
                    };

                    _searchCommand.Parameters.Add(guidParam);
                }
            }


            // A HashSet keeps each ModelSearchResult once under that type's equality, so repeated
            // rows collapse.
            var results = new HashSet<ModelSearchResult>();
            using (var rdr = _searchCommand.ExecuteReader())
            {
                // The activity check runs around each Read so that reading can stop early and
                // return the results collected so far.
                while (IsCommandActive() && rdr.Read())
                {
                    if (!IsCommandActive()) return results;

                    // The cast requires element_guid to come back as a Guid; a NULL or a value of
                    // another type makes it throw InvalidCastException.
                    var elementGuid = (Guid)rdr["element_guid"];
                    var result = new ModelSearchResult(elementGuid, _modelPartId);
                    results.Add(result);
                }
            }

            return results;
        }

        [Obsolete("Use GetSearchProperties method instead")]
        public IReadOnlyCollection<SearchProperty> GetProperties()
        {
            return _propertiesSelector.Select();
        }

        public IReadOnlyCollection<ModelSearchProperty> GetSearchProperties()
        {
            return _propertiesSelector.SelectProperties();
        }

        /// <summary>
        /// Created once and reused by every Search call; only CommandText and Parameters change
        /// between calls.
        /// </summary>
        private void InitSearchCommand()
        {
            _searchCommand = _connection.CreateCommand();
            _searchCommand.CommandType = CommandType.Text;
        }

        private bool IsCommandActive()
        {
            return !_isDisposed || _searchCommand.Connection.State == ConnectionState.Open;
        }

        /// <summary>
        /// The flag is set before the command and connection are released, so IsCommandActive can
        /// observe it.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            _searchCommand?.Dispose();
            _connection?.Dispose();
        }
    }
}
