/*
 * Updates, removes or adds chat members; each call takes an array of person ids.
 */
namespace Welletec.Pilot.SDK
{
    public interface IChatControlsInteraction
    {
        void UpdateMembers(int[] memberIds);
        void RemoveMembers(int[] memberIds);
        void AddMembers(int[] memberIds);
    }
}
