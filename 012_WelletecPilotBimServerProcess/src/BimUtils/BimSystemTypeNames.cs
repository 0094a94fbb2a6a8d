namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// Names of the BIM object types in the Pilot metadata that the BIM server works with.
    /// </summary>
    public static class BimSystemTypeNames
    {
        public const string ModelPart = "bim_modelPart";
        public const string Other3DModelPart = "bim_modelPart_other3Dmodel";
        public const string PointCloudModelPart = "bim_modelPart_pointCloud";

        /// <summary>
        /// The types of the model parts, the objects the processed files become.
        /// </summary>
        public static string[] AllModelParts()
        {
            return new[] { ModelPart, Other3DModelPart, PointCloudModelPart };
        }

        /// <summary>
        /// The model parts whose elements have properties and a search index; point clouds have
        /// none.
        /// </summary>
        public static string[] SearchIndexingTypes()
        {
            return new[] { ModelPart, Other3DModelPart };
        }

        /// <summary>
        /// The types the metadata must hold for the BIM server to work.
        /// </summary>
        public static string[] All()
        {
            return new[] { BimTypeNames.CoordinationModel, ModelPart, Other3DModelPart, PointCloudModelPart };
        }
    }
}
