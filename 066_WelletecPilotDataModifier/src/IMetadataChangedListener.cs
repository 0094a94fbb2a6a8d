/*
 * Receives an INMetadata through OnMetadataChanged.
 */
namespace Welletec.Pilot.DataModifier
{
    using Welletec.Pilot.DataClasses;

    public interface IMetadataChangedListener
    {
        void OnMetadataChanged(INMetadata metadata);
    }
}
