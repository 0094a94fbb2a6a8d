/*
 * Describes a user-defined state by Guid, with name, title, raw icon bytes, a named colour and a
 * deleted flag.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface IUserState
    {
        Guid Id { get; }
        string Name { get; }
        string Title { get; }
        byte[] Icon { get; }
        UserStateColorNames Color { get; }
        bool IsDeleted { get; }
    }
}
