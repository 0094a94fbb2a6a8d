/*
 * Exports the object card control provider to MEF and returns the extension provider's controls
 * for two cases. One is a card for a new object, built from its id, type, parent and initial
 * attributes; the other is a card for an existing object, optionally read-only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.ObjectCard;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
  [Export(typeof(IObjectCardControlProvider))]
  public class ObjectCardControlProvider : MarshalByRefObject, IObjectCardControlProvider
  {
    private readonly IObjectCardControlProvider _extensionObjectCardControlsProvider;

    public ObjectCardControlProvider(IObjectCardControlProvider extensionObjectCardControlsProvider)
    {
      _extensionObjectCardControlsProvider = extensionObjectCardControlsProvider;
    }

    public ObjectCardControl GetObjectCardControl(Guid newObjectId, IType newObjectType, Guid parentObjectId, IDictionary<string, object> initAttributes)
    {
      // The control is returned as received; the wrapper neither checks it for null nor changes
      // it.
      ObjectCardControl control = _extensionObjectCardControlsProvider.GetObjectCardControl(newObjectId, newObjectType, parentObjectId, initAttributes);
      return control;
    }

    public ObjectCardControl GetObjectCardControl(Guid objectId, bool isReadonly)
    {
      ObjectCardControl control = _extensionObjectCardControlsProvider.GetObjectCardControl(objectId, isReadonly);
      return control;
    }
  }
}
