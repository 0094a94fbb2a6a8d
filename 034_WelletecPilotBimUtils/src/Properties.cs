using Welletec.Pilot.Bim.Search.SDK;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// Property sets the parser adds under fixed names, which the viewer shows under localized ones.
    /// </summary>
    public static class Properties
    {
        public static string[] CategoriesToBeLocalized()
        {
            return new[]
            {
                PropertyNames.GeometryInformationCategory,
                PropertyNames.ElementInformationCategory,
                PropertyNames.FileInformationCategory,
                PropertyNames.TrueNorthCategory
            };
        }
    }
}
