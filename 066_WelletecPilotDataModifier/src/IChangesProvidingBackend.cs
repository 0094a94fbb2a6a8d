/*
 * A modifier backend that is itself an IProvideChanges, accepts further IProvideChanges through
 * Register, and returns a change by Guid.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;
    using Welletec.Pilot.DataClasses;

    public interface IChangesProvidingBackend : IModifierBackend, IProvideChanges
    {
        void Register(IProvideChanges provideChanges);

        INChange GetChange(Guid id);
    }
}
