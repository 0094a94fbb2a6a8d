using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Read-only view of metadata. It keeps its own copy of the source, so later changes to the
    /// DMetadata it was built from are not seen; Clone() hands out a new editable copy.
    /// </summary>
    public class NMetadata : INMetadata
    {
        private readonly DMetadata _metadata;

        public NMetadata(DMetadata source)
        {
            _metadata = source.Clone();
            Types = _metadata.Types.Select(t => (INType)new NType(t)).ToList();
        }

        public long Version => _metadata.Version;
        public IReadOnlyList<INType> Types { get; }
        public IReadOnlyList<INUserState> UserStates => _metadata.UserStates;
        public IReadOnlyCollection<INUserStateMachine> StateMachines => _metadata.StateMachines;
        public IReadOnlyList<AutomationScript> AutomationConfig => _metadata.AutomationConfig;

        public DMetadata Dto => _metadata.Clone();

        public DMetadata Clone()
        {
            return _metadata.Clone();
        }
    }
}
