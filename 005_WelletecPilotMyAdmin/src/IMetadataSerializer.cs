/*
 * Declares how DMetadata is saved to and loaded from a named file.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    public interface IMetadataSerializer
    {
        void Serialize(string filename, DMetadata metadata);
        DMetadata Deserialize(string filename);
    }
}
