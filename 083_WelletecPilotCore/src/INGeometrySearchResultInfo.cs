/*
 * One geometry search hit: object Guid, named thumbnail bytes, a total and two coordinate pairs.
 */
using System;

namespace Welletec.Pilot.Core
{
    public interface INGeometrySearchResultInfo
    {
        string ThumbName { get; }
        byte[] Thumbnail { get; }
        Guid ObjectId { get; }
        int Total { get; }
        double X { get; }
        double Y { get; }
        double LeftUpX { get; }
        double LeftUpY { get; }
    }
}
