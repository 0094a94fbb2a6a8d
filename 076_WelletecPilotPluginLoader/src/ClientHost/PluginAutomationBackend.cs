using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Automation;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// The automation backend handed to a plug-in's activity: the objects and types of the modifier
    /// backend the activity runs on, in their SDK form.
    /// </summary>
    public class PluginAutomationBackend : IAutomationBackend
    {
        private readonly IModifierBackend _backend;

        public PluginAutomationBackend(IModifierBackend backend)
        {
            _backend = backend;
        }

        public IDataObject GetObject(Guid id)
        {
            return DataObjects.Create(_backend.GetObject(id), _backend);
        }

        public IDictionary<int, IType> GetTypes()
        {
            return _backend.GetTypes().ToDictionary(x => x.Key, x => (IType)DataObjects.Create(x.Value));
        }
    }
}
