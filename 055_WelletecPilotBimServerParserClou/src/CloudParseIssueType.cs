/*
 * Each issue kind is a distinct power of two, so each one occupies its own bit.
 */
namespace Welletec.Pilot.BimServer.ParserCloudPoints
{
    /// Cloud Parser issue types
    public enum CloudParseIssueType
    {
        NO_COLOR = 1,
        NO_INTENSITY = 2,
        DEGENERATE_CHUNKS = 4,
        DUPLICATED_POINTS = 8
    }
}
