/*
 * Modifier over a backend whose Apply is disabled by throwing NotSupportedException.
 */
using System;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class NoApplyModifier : ModifierBase, IModifier
    {
        public NoApplyModifier(IModifierBackend backend) : base(backend, true)
        {
        }

        /// <summary>
        /// Hides the inherited Apply, so every call made through this type throws.
        /// </summary>
        public new Guid Apply(Guid? extensionId = null)
        {
            throw new NotSupportedException();
        }
    }
}
