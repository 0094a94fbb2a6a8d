namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// Names of the other BIM object types in the Pilot metadata.
    /// </summary>
    public static class BimTypeNames
    {
        public const string CoordinationModel = "bim_coordinationModel";
        public const string SearchSet = "bim_searchSet";
        public const string SearchSetsFolder = "bim_searchSetsFolder";
        public const string ModelCheckerJournalsFolder = "bim_modelCheckerJournalsFolder";
        public const string ModelRemarksFolder = "bim_modelRemarksFolder";
    }
}
