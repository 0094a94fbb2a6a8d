/*
 * Exports the transition manager to MEF as a by-reference object. Listing transitions for the
 * current or a given state, checking one transition and reading an attribute's starting state are
 * all answered by the wrapped manager, using the same attribute values and person.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
  [Export(typeof(ITransitionManager))]
  public class TransitionManager : MarshalByRefObject, ITransitionManager, IDisposable
  {
    private readonly ITransitionManager _transitionManager;

    public TransitionManager(ITransitionManager transitionManager)
    {
      // There is no null check, so a null manager only fails on the first forwarded call.
      _transitionManager = transitionManager;
    }

    public IEnumerable<ITransition> GetAvailableTransitions(IAttribute attribute, IDictionary<string, object> attributes, IPerson person)
    {
      return _transitionManager.GetAvailableTransitions(attribute, attributes, person);
    }

    public IEnumerable<ITransition> GetAvailableTransitionsForState(IAttribute attribute, Guid state, IDictionary<string, object> attributes, IPerson person)
    {
      return _transitionManager.GetAvailableTransitionsForState(attribute, state, attributes, person);
    }

    public Guid GetStartingState(IAttribute attribute)
    {
      return _transitionManager.GetStartingState(attribute);
    }

    public bool IsTransitionAvailable(ITransition transition, IDictionary<string, object> attributes, IPerson person)
    {
      return _transitionManager.IsTransitionAvailable(transition, attributes, person);
    }

    /// <summary>
    /// Disposing does nothing to the wrapped manager.
    /// </summary>
    public void Dispose()
    {
    }
  }
}
