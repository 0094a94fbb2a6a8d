/*
 * An IModifierBase that applies its changes, returning a Guid; extensionId is optional.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;

    public interface IModifier : IModifierBase
    {
        Guid Apply(Guid? extensionId = null);
    }
}
