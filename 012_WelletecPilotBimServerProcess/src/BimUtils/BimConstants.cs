namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// Attribute names of the BIM objects.
    /// </summary>
    public static class BimConstants
    {
        public const string NameKey = "name";

        /// <summary>
        /// The version of the coordination model's metadata (see BimMetadataVersionUpdater).
        /// </summary>
        public const string MetaDataVersionKey = "metadata_version";

        public const string LEFT_MODEL_PART_ID_ATTRIBUTE = "first_modelpart_id";
        public const string RIGHT_MODEL_PART_ID_ATTRIBUTE = "second_modelpart_id";

        public const string COLLISION_JOURNAL_FIRST_IFC_CLASSES_ATTRIBUTE = "first_ifc_classes";
        public const string COLLISION_JOURNAL_SECOND_IFC_CLASSES_ATTRIBUTE = "second_ifc_classes";

        public const string COLLISION_JOURNAL_LEFT_SEARCH_SET_ID_ATTRIBUTE = "left_search_set_id";
        public const string COLLISION_JOURNAL_RIGHT_SEARCH_SET_ID_ATTRIBUTE = "right_search_set_id";
    }
}
