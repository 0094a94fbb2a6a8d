using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// The remark kinds a remark type's configuration declares, read from the type's parsed
    /// configuration (cached per type by ParsedConfiguration).
    /// </summary>
    public static class TypeRemarksConfigurationExtensions
    {
        /// <summary>
        /// Null when the configuration cannot be read.
        /// </summary>
        public static RemarksConfiguration GetRemarksConfigurations(this INType type)
        {
            return type.ParsedConfiguration().RemarkConfigurations;
        }
    }
}
