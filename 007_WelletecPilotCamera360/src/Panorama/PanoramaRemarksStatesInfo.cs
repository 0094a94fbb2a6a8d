/*
 * Holds workflow data for panorama remarks: a list of user states and the transitions that can be
 * offered, each naming a target state, a title and an attribute name.
 */
using Welletec.Pilot.SDK;
using System.Collections.Generic;

namespace Welletec.Pilot.Camera360.Panorama
{
    public class PanoramaRemarksStatesInfo
    {
        public List<IUserState> States { get; private set; } = new List<IUserState>();
        public List<PanoramaRemarksStateTransitionCommandArg> AvailableTransitions { get; private set; } = new List<PanoramaRemarksStateTransitionCommandArg>();

        public PanoramaRemarksStatesInfo()
        {
        }

        /// <summary>
        /// The lists are stored as passed, not copied, so a null argument leaves the property null
        /// instead of the empty default.
        /// </summary>
        public PanoramaRemarksStatesInfo(List<IUserState> states, List<PanoramaRemarksStateTransitionCommandArg> transitions)
        {
            States = states;
            AvailableTransitions = transitions;
        }
    }

    public class PanoramaRemarksStateTransitionCommandArg
    {
        public IUserState StateTo { get; set; }
        public string TransitionTitle { get; set; }
        public string AttrName { get; set; }
    }
}
