namespace Welletec.Pilot.ServerExtensions.SDK
{
    /// <summary>
    /// Holds file-name constants; the search pattern composes to "*.servext.dll", matching any file
    /// with that suffix.
    /// </summary>
    public class ExtensionsConstants
    {
        /// <summary>
        /// Extension for server extension dll
        /// </summary>
        public const string SERVER_EXTENSION_EXTENSION = ".servext.dll";

        /// <summary>
        /// Extension for server extension dll search pattern
        /// </summary>
        public const string SERVER_EXTENSION_SEARCH_PATTERN = "*" + SERVER_EXTENSION_EXTENSION;
    }
}
