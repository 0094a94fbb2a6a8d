/*
 * Plugin object modifier that keeps the base wiring of modifier, file storage, backend and
 * extension id but refuses to commit changes.
 */
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using System;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class NoApplyPluginObjectModifier : PluginObjectModifier
    {
        public NoApplyPluginObjectModifier(IModifier modifier, IFileStorage fileStorage, IModifierBackend backend, Guid extensionId)
            : base(modifier, fileStorage, backend, extensionId)
        {
        }

        /// <summary>
        /// As an override, this throws even when called through a PluginObjectModifier reference.
        /// </summary>
        public override void Apply()
        {
            throw new NotSupportedException();
        }
    }
}
