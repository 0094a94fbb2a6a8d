/*
 * Contract for writing a configuration to a named file and reading it back.
 */
namespace Welletec.Pilot.DataClasses.Configuration
{
    public interface IConfigurationSerializer
    {
        void Serialize(string filename, SConfiguration configuration);
        SConfiguration Deserialize(string filename);
    }
}
