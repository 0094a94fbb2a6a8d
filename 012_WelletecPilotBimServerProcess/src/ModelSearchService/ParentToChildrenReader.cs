/*
 * Reads a parent-to-children map from an extracted index database opened read-only. Each property
 * row named PropertyNames.ParentId supplies a parent GUID from its guid column and the GUID of the
 * element holding it as the child. The query runs on the first Read, and the results are cached
 * for later calls.
 */
namespace Welletec.Pilot.BimServer.Process.ModelSearchService;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using Welletec.Pilot.Bim.Search.SDK;

public class ParentToChildrenReader : IDisposable
{
    private readonly SQLiteConnection _connection;
    private SQLiteCommand? _command;
    /// <summary>
    /// Filled by Read. An empty cache means either no read has happened yet or the query found no
    /// rows.
    /// </summary>
    private readonly Dictionary<Guid, List<Guid>> _parentToChildrenHierarchyCache = new();
    
    public ParentToChildrenReader(string indexBmFile)
    {
        if (!File.Exists(indexBmFile))
        {
            throw new FileNotFoundException("Index data base file not found");
        }
        _connection = new SQLiteConnection();
        Connect(indexBmFile);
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

    private void InitializeCommand()
    {
        _command = _connection.CreateCommand();
        _command.CommandType = CommandType.Text;
        // The property name is embedded directly into the query text.
        _command.CommandText = $@"SELECT pv.guid AS parent_id, ei.element_guid AS child_id FROM property_values pv JOIN names n ON pv.name_id = n.id JOIN element_ids ei ON pv.element_id = ei.id WHERE n.name = '{PropertyNames.ParentId}'";
    }
    
    public IReadOnlyDictionary<Guid, List<Guid>> Read()
    {
        // When the cache is empty, the query runs again and InitializeCommand creates a new
        // command.
        if (_parentToChildrenHierarchyCache.Any())
        {
            return _parentToChildrenHierarchyCache;
        }
        
        InitializeCommand();
        using var reader = _command.ExecuteReader();
        while (reader.Read())
        {
            // Both columns are cast directly, so a NULL value throws InvalidCastException.
            var parentGuid = (Guid)reader["parent_id"];
            var childGuid = (Guid)reader["child_id"];
        
            // Rows (P, A), (P, B), (Q, C) give {P: [A, B], Q: [C]}, with children kept in row
            // order.
            if (_parentToChildrenHierarchyCache.TryGetValue(parentGuid, out var children))
            {
                children.Add(childGuid);
            }
            else
            {
                _parentToChildrenHierarchyCache[parentGuid] = new List<Guid>() { childGuid };
            }
        }
        
        // The first read returns a read-only wrapper, while later calls return the cache
        // dictionary typed as IReadOnlyDictionary.
        return _parentToChildrenHierarchyCache.AsReadOnly();
    }

    /// <summary>
    /// The command is null if Read was never called.
    /// </summary>
    public void Dispose()
    {
        _command?.Dispose(); 
        _connection?.Dispose();
    }
}
