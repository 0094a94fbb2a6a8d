/*
 * Pairs a position id with an ordering number; the type is marked obsolete in favour of the order
 * in DPerson.Positions.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    [System.Obsolete("Use order from DPerson.Positions list")]
    public class MPosition
    {
        [ProtoMember(1)]
        public int Order { get; }

        [ProtoMember(2)]
        public int Position { get; }
        
        public MPosition(int order, int position)
        {
            Order = order;
            Position = position;
        }

        /// <summary>
        /// Both values default to 0.
        /// </summary>
        public MPosition()
        {
            Order = 0;
            Position = 0;
        }
    }
}
