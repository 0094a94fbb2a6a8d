/*
 * Server extension file suffix, plus the matching "*.servext.dll" search pattern.
 */
namespace Welletec.Pilot.ServerExtensions.SDK
{
    public class ExtensionsConstants
    {
        public const string SERVER_EXTENSION_EXTENSION = ".servext.dll";
        public const string SERVER_EXTENSION_SEARCH_PATTERN = "*" + SERVER_EXTENSION_EXTENSION;
    }
}
