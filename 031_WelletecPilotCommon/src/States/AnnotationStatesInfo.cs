/*
 * Carries a string-keyed dictionary of INUserState objects, a list of transition entries and a
 * metadata version. Each StateTransitionCommandArg pairs a target state with a title and an
 * attribute name, and overrides equality so that entries with matching values compare equal in
 * lists and hashed collections.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common.States
{
    public class AnnotationStatesInfo
    {
        public long MetadataVersion { get; private set; }
        public Dictionary<string, INUserState> States { get; private set; } = new Dictionary<string, INUserState>();
        public List<StateTransitionCommandArg> AvailableTransitions { get; private set; } = new List<StateTransitionCommandArg>();

        public AnnotationStatesInfo() { }

        /// <summary>
        /// Stores the passed references as they are, so later changes to those collections show
        /// through here. Passing null replaces the empty defaults.
        /// </summary>
        public AnnotationStatesInfo(Dictionary<string, INUserState> states,
                                    List<StateTransitionCommandArg> transitions,
                                    long metadataVersion)
        {
            States = states;
            AvailableTransitions = transitions;
            MetadataVersion = metadataVersion;
        }
    }

    public class StateTransitionCommandArg
    {
        public INUserState StateTo { get; set; }
        public string TransitionTitle { get; set; }
        public string AttrName { get; set; }

        public override int GetHashCode()
        {
            return (StateTo?.GetHashCode() ?? 0) ^ (TransitionTitle?.GetHashCode() ?? 0) ^ (AttrName?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// Target states are compared by reference, because == on interface-typed operands is
        /// reference equality. Titles and attribute names compare by string value, so two null
        /// titles match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var cmd = obj as StateTransitionCommandArg;
            if (cmd == null) return false;

            return StateTo == cmd.StateTo && TransitionTitle == cmd.TransitionTitle && AttrName == cmd.AttrName;
        }
    }

}
