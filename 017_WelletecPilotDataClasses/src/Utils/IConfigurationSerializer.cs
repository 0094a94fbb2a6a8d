/*
 * Writes an SConfiguration to a named file and reads one back from a named file.
 */
using System.Xml.Serialization;

namespace Welletec.Pilot.DataClasses.Utils
{
    public interface IConfigurationSerializer
    {
        void Serialize(string filename, SConfiguration configuration);

        SConfiguration Deserialize(string filename);
    }
}
