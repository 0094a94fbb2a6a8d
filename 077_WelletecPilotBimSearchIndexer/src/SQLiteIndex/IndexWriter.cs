/*
 * Writes property values into the index. It turns element Guids, property names and category names
 * into integer ids and inserts one property_values row per value. Every AddValue overload follows
 * the same order: element id, then name id, then category id, then the insert command for the
 * value's type. All ten commands are created once on the caller's connection and reused, so the
 * writes join whatever transaction that connection has open. Dispose releases the commands but
 * leaves the connection to its owner.
 */
using System;
using System.Data.SQLite;
using Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex.Commands;
using Welletec.Pilot.Bim.Search.SDK.ModelProperties;

namespace Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex
{
    public class IndexWriter : IIndexWriter<string>, IIndexWriter<bool>, IIndexWriter<long>, 
        IIndexWriter<double>, IIndexWriter<DateTime>, IIndexWriter<Guid>
    {
        /// <summary>
        /// Lookup commands whose returned integers become the element_id, name_id and category_id
        /// stored in each row.
        /// </summary>
        private readonly ElementIdCommand _elementIdCommand;
        private readonly PropertyNameCommand _propertyNameCommand;
        private readonly PropertyCategoryCommand _propertyCategoryCommand;
        /// <summary>
        /// One insert command per stored value type, plus one for rows whose value type is unknown.
        /// </summary>
        private readonly StringPropertyCommand _stringPropertyCommand;
        private readonly BoolPropertyCommand _boolPropertyCommand;
        private readonly LongPropertyCommand _longPropertyCommand;
        private readonly DoublePropertyCommand _doublePropertyCommand;
        private readonly DatePropertyCommand _datePropertyCommand;
        private readonly GuidPropertyCommand _guidPropertyCommand;
        private readonly UnknownTypePropertyCommand _unknownTypePropertyCommand;

        public IndexWriter(SQLiteConnection connection)
        {
            _elementIdCommand = new ElementIdCommand(connection);
            _propertyNameCommand = new PropertyNameCommand(connection);
            _propertyCategoryCommand = new PropertyCategoryCommand(connection);
            _stringPropertyCommand = new StringPropertyCommand(connection);
            _boolPropertyCommand = new BoolPropertyCommand(connection);
            _longPropertyCommand = new LongPropertyCommand(connection);
            _doublePropertyCommand = new DoublePropertyCommand(connection);
            _datePropertyCommand = new DatePropertyCommand(connection);
            _guidPropertyCommand = new GuidPropertyCommand(connection);
            _unknownTypePropertyCommand = new UnknownTypePropertyCommand(connection);
        }

        /// <summary>
        /// The returned integer is stored as element_id in every row. The same Guid must map to the
        /// same integer for one element's rows to be found together.
        /// </summary>
        private int AddElementId(Guid elementId)
        {
            return _elementIdCommand.AddName(elementId);
        }

        private int AddPropertyName(string name)
        {
            return _propertyNameCommand.AddName(name);
        }

        private int AddPropertyCategoryName(string category)
        {
            return _propertyCategoryCommand.AddCategory(category);
        }

        /// <summary>
        /// Also receives the empty-string placeholder that IndexWriterExtensions writes with
        /// isEmpty true.
        /// </summary>
        public void AddValue(Guid elementId, ModelSearchProperty searchProperty, string strValue, bool isEmpty)
        {
            var elementIdType = AddElementId(elementId);
            var nameType = AddPropertyName(searchProperty.Name);
            var categoryType = AddPropertyCategoryName(searchProperty.CategoryName);

            _stringPropertyCommand.AddValue(elementIdType, nameType, categoryType, strValue, isEmpty);
        }

        public void AddValue(Guid elementId, ModelSearchProperty searchProperty, bool boolValue, bool isEmpty)
        {
            var elementIdType = AddElementId(elementId);
            var nameType = AddPropertyName(searchProperty.Name);
            var categoryType = AddPropertyCategoryName(searchProperty.CategoryName);
            _boolPropertyCommand.AddValue(elementIdType, nameType, categoryType, boolValue, isEmpty);
        }

        public void AddValue(Guid elementId, ModelSearchProperty searchProperty, long longValue, bool isEmpty)
        {
            var elementIdType = AddElementId(elementId);
            var nameType = AddPropertyName(searchProperty.Name);
            var categoryType = AddPropertyCategoryName(searchProperty.CategoryName);
            _longPropertyCommand.AddValue(elementIdType, nameType, categoryType, longValue, isEmpty);
        }

        /// <summary>
        /// The double is stored as given. Rounding and decimal conversion happen in
        /// IndexWriterExtensions before this call.
        /// </summary>
        public void AddValue(Guid elementId, ModelSearchProperty searchProperty, double doubleValue, bool isEmpty)
        {
            var elementIdType = AddElementId(elementId);
            var nameType = AddPropertyName(searchProperty.Name);
            var categoryType = AddPropertyCategoryName(searchProperty.CategoryName);
            _doublePropertyCommand.AddValue(elementIdType, nameType, categoryType, doubleValue, isEmpty);
        }

        /// <summary>
        /// The date command reduces the value to ticks, so the Kind is not stored.
        /// </summary>
        public void AddValue(Guid elementId, ModelSearchProperty searchProperty, DateTime dateTimeValue, bool isEmpty)
        {
            var elementIdType = AddElementId(elementId);
            var nameType = AddPropertyName(searchProperty.Name);
            var categoryType = AddPropertyCategoryName(searchProperty.CategoryName);
            _datePropertyCommand.AddValue(elementIdType, nameType, categoryType, dateTimeValue, isEmpty);
        }

        public void AddValue(Guid elementId, ModelSearchProperty searchProperty, Guid guidValue, bool isEmpty)
        {
            var elementIdType = AddElementId(elementId);
            var nameType = AddPropertyName(searchProperty.Name);
            var categoryType = AddPropertyCategoryName(searchProperty.CategoryName);
            _guidPropertyCommand.AddValue(elementIdType, nameType, categoryType, guidValue, isEmpty);
        }

        /// <summary>
        /// Writes a row carrying only the three ids. Unlike the typed overloads, this one takes no
        /// isEmpty argument.
        /// </summary>
        public void AddUnknownTypeValue(Guid elementId, ModelSearchProperty searchProperty)
        {
            var elementIdType = AddElementId(elementId);
            var nameType = AddPropertyName(searchProperty.Name);
            var categoryType = AddPropertyCategoryName(searchProperty.CategoryName);
            _unknownTypePropertyCommand.AddUnknownTypeValue(elementIdType, nameType, categoryType);
        }

        /// <summary>
        /// Releases every command but does not close the connection passed to the constructor,
        /// which lets IndexDatabaseCreator commit afterwards.
        /// </summary>
        public void Dispose()
        {
            _elementIdCommand?.Dispose();
            _propertyNameCommand?.Dispose();
            _propertyCategoryCommand?.Dispose();
            _stringPropertyCommand?.Dispose();
            _boolPropertyCommand?.Dispose();
            _longPropertyCommand?.Dispose();
            _doublePropertyCommand?.Dispose();
            _datePropertyCommand?.Dispose();
            _guidPropertyCommand?.Dispose();
            _unknownTypePropertyCommand?.Dispose();
        }
    }
}
