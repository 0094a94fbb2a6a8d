/*
 * File-name suffixes and the matching wildcard patterns, such as *.servext.dll, used to find
 * server and web extension assemblies in a folder.
 */
namespace Welletec.Pilot.ServerExtensions.SDK
{
    public class ExtensionsConstants
    {
        public const string SERVER_EXTENSION_EXTENSION = ".servext.dll";
        public const string SERVER_EXTENSION_SEARCH_PATTERN = "*" + ExtensionsConstants.SERVER_EXTENSION_EXTENSION;

        public const string SERVER_WEBEXTENSION_EXTENSION = ".webext.dll";
        public const string SERVER_WEBEXTENSION_SEARCH_PATTERN = "*" + ExtensionsConstants.SERVER_WEBEXTENSION_EXTENSION;
    }

}
