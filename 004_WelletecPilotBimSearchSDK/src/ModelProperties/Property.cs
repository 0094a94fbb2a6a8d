/*
 * Keeps an older set of common properties, marked obsolete in favour of ModelProperty. They return
 * plain SearchProperty objects, so they lack the comparison and presence builders. Each getter
 * builds a new instance with the same names, category and data types as its ModelProperty
 * counterpart.
 */
using System;

namespace Welletec.Pilot.Bim.Search.SDK.ModelProperties
{
    [Obsolete("Use ModelProperty instead")]
    public static class Property
    {
        public static SearchProperty GlobalIdReadable => new SearchProperty(PropertyNames.GlobalIdReadable,
            PropertyNames.CommonPropertiesCategory, Serialization.PropertyDataType.String);

        public static SearchProperty Name => new SearchProperty(PropertyNames.Name, PropertyNames.CommonPropertiesCategory,
            Serialization.PropertyDataType.String);

        public static SearchProperty Type => new SearchProperty(PropertyNames.Type, PropertyNames.CommonPropertiesCategory,
            Serialization.PropertyDataType.String);

        public static SearchProperty ParentId => new SearchProperty(PropertyNames.ParentId, PropertyNames.CommonPropertiesCategory,
            Serialization.PropertyDataType.Guid);

        public static SearchProperty ModelPartId => new SearchProperty(PropertyNames.ModelPartId, PropertyNames.CommonPropertiesCategory,
            Serialization.PropertyDataType.Guid);

        public static SearchProperty ModelPartName =>
            new SearchProperty(PropertyNames.ModelPartName, PropertyNames.CommonPropertiesCategory,
                Serialization.PropertyDataType.String);

        public static SearchProperty PartOf =>
            new SearchProperty(PropertyNames.PartOf, PropertyNames.CommonPropertiesCategory, Serialization.PropertyDataType.Guid);

        /// <summary>
        /// Unlike ModelProperty.WithName, the category defaults to null and the kind to String, so
        /// WithName("Mark") creates a string property with no category.
        /// </summary>
        public static SearchProperty WithName(string name, string categoryName = null, Serialization.PropertyDataType kind = Serialization.PropertyDataType.String)
        {
            return new SearchProperty(name, categoryName, kind);
        }
    }
}
