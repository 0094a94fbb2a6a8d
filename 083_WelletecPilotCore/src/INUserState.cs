/*
 * A read-only user state definition with a Guid id, a name, a title, an icon, a color and a
 * deleted flag, clonable to MUserState.
 */
using Welletec.Pilot.DataClasses;
namespace Welletec.Pilot.Core
{
    public interface INUserState : IClonableTo<MUserState>
    {
        System.Guid Id { get; }
        string Name { get; }
        string Title { get; }
        byte[] Icon { get; }
        UserStateColors Color { get; }
        bool IsDeleted { get; }
    }
}
