/*
 * User state with id, name, title, icon bytes and color; IsDeleted, IsCompletionState and
 * IsSystemState mark its role, and both Clone and Dto yield MUserState.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public interface INUserState : IClonableTo<MUserState>, IProvideDto<MUserState>
    {
        Guid Id { get; }

        string Name { get; }

        string Title { get; }

        byte[] Icon { get; }

        UserStateColors Color { get; }

        bool IsDeleted { get; }

        bool IsCompletionState { get; }

        bool IsSystemState { get; }
    }
}
