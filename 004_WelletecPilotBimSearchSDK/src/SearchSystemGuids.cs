/*
 * Static name strings for the search data: Pilot type names for search set folders and sets,
 * attribute names for a set's name and stored request, and the property categories and property
 * names found in the model index.
 */
using System;

namespace Welletec.Pilot.Bim.Search.SDK
{
    public static class TypeNames
    {
        public static string SearchSetFolder = "bim_searchSetsFolder";
        public static string SearchSet = "bim_searchSet";
    }

    public static class AttributeNames
    {
        public static string Name = "name";
        public static string SearchRequest = "searchRequest";
    }

    public static class PropertyNames
    {
        /// <summary>
        /// The first group of fields holds property category names. The group after the blank line
        /// holds property names.
        /// </summary>
        public static string CommonPropertiesCategory = "Common_Properties";
        public static string GeometryInformationCategory = "Pset_GeometryInformation";
        public static string ElementInformationCategory = "Pset_ElementInformation";
        public static string FileInformationCategory = "Pset_FileInformation";
        public static string TrueNorthCategory = "TrueNorth";

        public static string Name = "Name";
        public static string GlobalId = "GlobalId";
        public static string Type = "Type";
        public static string GlobalIdReadable = "GlobalId (readable)";
        public static string ParentId = "ParentId";
        public static string ModelPartId = "ModelPartId";
        public static string ModelPartName = "ModelPartName";
        /// <summary>
        /// SearchSetsHelper.IsSpecialField compares field names against this value, ignoring case.
        /// </summary>
        public static string PartOf = "PartOf";
        public static string RepresentationStatus = "RepresentationStatus";
    }
}
