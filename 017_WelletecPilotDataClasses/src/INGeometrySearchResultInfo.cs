/*
 * One geometry search hit: object id, thumbnail bytes and name, a Total count, and X, Y and
 * LeftUpX, LeftUpY coordinate pairs.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public interface INGeometrySearchResultInfo
    {
        string ThumbName { get; }

        byte[] Thumbnail { get; }

        Guid ObjectId { get; }

        int Total { get; }

        double X { get;}

        double Y { get; }

        double LeftUpX { get;  }

        double LeftUpY { get; }
    }
}
