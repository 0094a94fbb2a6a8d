/*
 * Declares a callback that is handed metadata when it changes.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface IMetadataChangedListener
    {
        void OnMetadataChanged(INMetadata metadata);
    }
}
