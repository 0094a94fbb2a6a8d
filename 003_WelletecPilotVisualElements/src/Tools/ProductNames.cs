namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Names of the product's services as the messages show them.
    /// </summary>
    public static class ProductNames
    {
        public const string PilotTextSearchService = "Pilot text search service";
    }
}
