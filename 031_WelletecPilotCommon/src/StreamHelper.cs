using System.IO;
using System.Text;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Provides methods for working with streams.
    /// </summary>
    public sealed class StreamHelper : IStreamHelper
    {
        /// <summary>
        /// Get Stream for working with File.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <param name="append">Is need to append to File.</param>
        /// <param name="encoding">File encoding.</param>
        /// <returns>Returns Stream for working with File.</returns>
        public StreamWriter GetStream(string filePath, bool append, Encoding encoding)
        {
            // The caller owns the writer and must dispose it; with append set to false an existing
            // file is overwritten.
            return new StreamWriter(filePath, append, encoding);
        }
    }
}
