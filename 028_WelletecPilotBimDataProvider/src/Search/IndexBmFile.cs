/*
 * Pairs the local path of an extracted index file with the source file's modification time.
 */
using System;

namespace Welletec.Pilot.Bim.DataProvider.Search
{
    public class IndexBmFile
    {
        public IndexBmFile(DateTime timeStamp, string path)
        {
            TimeStamp = timeStamp;
            FilePath = path;
        }

        public DateTime TimeStamp { get; }

        public string FilePath { get; }
    }
}
