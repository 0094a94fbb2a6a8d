/*
 * Opens one extracted index database read-only through SQLite and produces a NodeInfoCollection
 * mapping each element GUID to its name and IFC type. The constructor checks the file, opens the
 * connection and prepares the single query. GetNodeInfo runs that query again on every call and
 * builds a new collection each time. Dispose releases the command and the connection.
 */
namespace Welletec.Pilot.BimServer.Process.ModelSearchService;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimModelChecker;

public class ModelPartNodeInfoReader
{
    /// <summary>
    /// Pivots property rows into one row per element using only the Common_Properties category.
    /// MAX(CASE ...) picks the Name and Type values. For example, rows Name='Door 1' and
    /// Type='IfcDoor' for one element give (guid, 'Door 1', 'IfcDoor'). An element without a Type
    /// row gets a NULL IfcType.
    /// </summary>
    private const string COMMAND = @"SELECT element_ids.element_guid as NodeId, MAX(CASE WHEN names.name = 'Name' THEN property_values.string END) as NodeName, MAX(CASE WHEN names.name = 'Type' THEN property_values.string END) AS IfcType FROM property_values JOIN element_ids ON element_ids.id = property_values.element_id  JOIN names ON property_values.name_id = names.id JOIN categories ON property_values.category_id = categories.id WHERE categories.category = 'Common_Properties' GROUP BY NodeId";
    
    private readonly SQLiteConnection _connection;
    private SQLiteCommand? _searchCommand;
    
    public ModelPartNodeInfoReader(string indexBmFile)
    {
        // A missing file fails here with FileNotFoundException before any connection object is
        // created.
        if (!File.Exists(indexBmFile))
        {
            throw new FileNotFoundException("Index data base file not found");
        }

        _connection = new SQLiteConnection();
        
        Connect(indexBmFile);
        _searchCommand = _connection.CreateCommand();
        _searchCommand.CommandType = CommandType.Text;
        _searchCommand.CommandText = COMMAND;
    }

    private void Connect(string filePath)
    {
        try
        {
            var connectionStringBuilder = GetConnectionStringBuilder(filePath);
            _connection.ConnectionString = connectionStringBuilder.ConnectionString;
            _connection.Open();
        }
        catch (Exception e)
        {
            _connection.Dispose();
            throw new SQLiteException(e.Message);
        }
    }

    private SQLiteConnectionStringBuilder GetConnectionStringBuilder(string dataSource)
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

    public NodeInfoCollection GetNodeInfo()
    {
        NodeInfoCollection nodeInfoCollection = new NodeInfoCollection();
        using var reader = _searchCommand.ExecuteReader();
        while (reader.Read())
        {
            // Rows with no GUID or no type are skipped, while a missing name becomes an empty
            // string.
            if (reader.IsDBNull(0) || reader.IsDBNull(2))
            {
                continue;
            }

            var guid = (Guid)reader["NodeId"];
            var name = reader.IsDBNull(1) ? string.Empty : (string)reader["NodeName"];
            // The parse is case-insensitive. A type string that does not match any IfcType member
            // leaves ifcType at its default value, and the row is still stored.
            Enum.TryParse((string)reader["IfcType"], true, out IfcType ifcType);
            nodeInfoCollection[guid] = new NodeInfo(name, (int)ifcType);
        }

        return nodeInfoCollection;
    }

    /// <summary>
    /// Disposes the command before the connection. NodeInfoIndexReader calls this on RemoveIndex
    /// and on its own Dispose.
    /// </summary>
    public void Dispose()
    {
        _searchCommand?.Dispose();
        _connection?.Dispose();
    }
}
