using System;
using System.Collections.Generic;
using Aardvark.Base;
using Aardvark.Data.Points;
using Welletec.Pilot.Bim.ParserInterfaces;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimServer.ParserCloudPoints
{
    /// Interface for parsing bim cloud point files
    internal interface IBimPointCloudParser
    {
        /// Parses cloud point file
        /// <param name="cloudInfo">Properties of parsed cloud file</param>
        /// <param name="config">Parser configs</param>
        /// <param name="dataBase">Converter output storage</param>
        /// <param name="parseErrorDetails">Collected parsing issues</param>
        ParsingResult Parse(CloudInfo cloudInfo, ParseConfig config, IPointCloudStorage dataBase, BimProgress progress, ICollection<CloudParseIssueType> parseErrorDetails);
    }

    /// Result of parsing a point cloud file
    internal struct ParsingResult
    {
        /// Parsed pack level
        public int effectivePackLevel;

        /// Numbers of chunks
        public int numberOfChunks;
        public int numberOfNodes;

        /// Offset for point positions
        public long pointOffset;

        /// Size of octree point
        public int pointSize;

        /// Bim point field format type
        public PointFormat pointFormat;
    }

    internal enum PointFormat { BGR8_FROM_INTENSITY, BGR8, NO_DATA, I8, BGRI8 };

    /// Octree node id inteval
    internal struct NodeInterval<T>
    {
        public ulong startId;
        public ulong endId;
        /// <summary>
        /// Receives a point position together with its per-point value of type T.
        /// </summary>
        public Action<(V3f, T)> action;
    }
}
