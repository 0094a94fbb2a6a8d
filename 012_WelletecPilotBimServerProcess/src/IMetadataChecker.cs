using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process
{
    /// <summary>
    /// Component for checking metadata of specific <see cref="INObject"/>
    /// </summary>
    public interface IMetadataChecker
    {
        /// <summary>
        /// Checks if metadata exists and has original changes which related to uneditable attributes.
        /// </summary>
        void CheckMetadata(INMetadata metadata);
    }
}
