/*
 * Holds a 128-bit value as two 64-bit halves with value equality.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public struct Md5
    {
        [ProtoMember(1)]
        public long Part1 { get; set; }

        [ProtoMember(2)]
        public long Part2 { get; set; }

        public override bool Equals(object obj)
        {
            // The is test also rejects null, so Equals(null) returns false.
            if (!(obj is Md5))
                return false;
            return Equals((Md5)obj);
        }

        public bool Equals(Md5 other)
        {
            return Part1 == other.Part1 && Part2 == other.Part2;
        }

        public override int GetHashCode()
        {
            // Multiplication binds before XOR: with Part1 = 1 and Part2 = 2 this gives 397 ^ 2 =
            // 399.
            return Part1.GetHashCode() * 397 ^ Part2.GetHashCode();
        }
    }
}
