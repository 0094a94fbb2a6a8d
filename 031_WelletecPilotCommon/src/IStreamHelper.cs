using System.IO;
using System.Text;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Opens writers on files.
    /// </summary>
    public interface IStreamHelper
    {
        StreamWriter GetStream(string filePath, bool append, Encoding encoding);
    }
}
