/*
 * Maps parse issue types to fixed user-facing messages and joins them into one errors string and
 * one warnings string. Missing color or intensity counts as a warning; degenerate chunks and
 * duplicate points count as errors.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.BimServer.ParserCloudPoints
{
  /// <summary>
  /// Ошибки парсинга точечного облака, общие длы инексации точечного облака и конвертации в IFC
  /// </summary>
  internal class CloudParseIssues
  {
    public const string NO_COLOR = "The point cloud does not contain point colors.";
    public const string NO_INTENSITY = "The point cloud does not contain point intensities.";
    public const string DEGENERATE_CHUNKS = "The point cloud contains invalid data.";
    public const string DUPLICATED_POINTS = "The point cloud contains duplicate points.";

    /// <summary>
    /// Объединяет список ошибок парсинга точечного облака в 2 сообщения (warnings и errors)
    /// </summary>
    public static void concatParseIssues(ICollection<CloudParseIssueType> parsingErrorDetails, out string errors, out string warnings)
    {
      List<string> err_ = new List<string>();
      List<string> warn_ = new List<string>();
      // Repeated issue types produce repeated lines, and any type not matched by the switch is
      // skipped silently.
      foreach (CloudParseIssueType p in parsingErrorDetails)
      {
        switch (p)
        {
          case CloudParseIssueType.NO_COLOR: warn_.Add(NO_COLOR); break;
          case CloudParseIssueType.NO_INTENSITY: warn_.Add(NO_INTENSITY); break;
          case CloudParseIssueType.DEGENERATE_CHUNKS: err_.Add(DEGENERATE_CHUNKS); break;
          case CloudParseIssueType.DUPLICATED_POINTS: err_.Add(DUPLICATED_POINTS); break;
        }
      }
      // Each result is null when no issue of its kind was found; otherwise the messages are joined
      // with newlines in input order.
      errors = err_.Count > 0 ? string.Join('\n', err_) : null;
      warnings = warn_.Count > 0 ? string.Join('\n', warn_) : null;
    }
  }
}
