using ProtoBuf;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DOrganisationUnitUpdateInfo
    {
        /// <summary>
        /// Lists are created here because the properties are get-only; deserialization adds to
        /// these instances.
        /// </summary>
        public DOrganisationUnitUpdateInfo()
        {
            VicePersons = new List<int>();
            PermanentVicePersons = new List<int>();
        }

        /// <summary>
        /// Заместители подразделения, для которых назначен приоритет замещения
        /// </summary>
        [ProtoMember(1)]
        public List<int> VicePersons { get; }

        /// <summary>
        /// Постоянные заместители подразделения
        /// </summary>
        [ProtoMember(2)]
        public List<int> PermanentVicePersons { get; }
    }
}
