/*
 * Hands out a fresh Modifier bound to the given backend on every call.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace PilotFilesListener
{
    public class ModifierFactory : IModifierFactory
    {
        public IModifier GetModifier(IBackend backend) => new Modifier(backend);
    }
}
