/*
 * Gives the shared modifier wrapper a working Apply. Changes are applied, tagged with the optional
 * extension id, only when any exist, and pending changes are cleared afterwards either way.
 */
using System;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class PluginObjectModifier: PluginObjectModifierBase
    {
        private readonly IModifier _modifier;
        private readonly Guid? _extensionId;

        public PluginObjectModifier(IModifier modifier, IFileStorage fileStorage, IModifierBackend backend, Guid? extensionId = null) : base(modifier, fileStorage, backend)
        {
            _modifier = modifier;
            _extensionId = extensionId;
        }

        public override void Apply()
        {
            if (_modifier.AnyChanges())
            {
                _modifier.Apply(_extensionId);
            }
            // This runs whether or not anything was applied, but it is skipped if Apply throws.
            Clear();
        }
    }
}
