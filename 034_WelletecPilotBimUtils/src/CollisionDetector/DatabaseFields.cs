namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    /// <summary>
    /// Column names of the collision results database, as its schema (DatabaseScripts) and the
    /// selects of CollisionResultCreator name them.
    /// </summary>
    public static class DatabaseFields
    {
        public static class Collisions
        {
            public const string Id = "id";
            public const string Date = "date";
            public const string StateId = "state_id";
            public const string FirstElementId = "first_id";
            public const string SecondElementId = "second_id";
            public const string FirstModelpartId = "first_modelpart_id";
            public const string SecondModelpartId = "second_modelpart_id";
            public const string FirstModelpartRefId = "first_modelpart_ref_id";
            public const string SecondModelpartRefId = "second_modelpart_ref_id";
            public const string FirstType = "first_type";
            public const string SecondType = "second_type";
            public const string DataBlob = "mesh_data";
            public const string Transformation = "transformation";
            public const string Counter = "counter";
            /// <summary>
            /// The counter's column in files of versions 0 and 1.
            /// </summary>
            public const string Description = "description";
            public const string Volume = "volume";
        }
    }

    public static class DatabaseValues
    {
        public const string CollissionsTableName = "collisions";
        public const string ModelPartRelationTableName = "modelPartRelation";
    }
}
