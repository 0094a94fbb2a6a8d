namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    /// <summary>
    /// JoiningSize - if it is defined, the following JoiningSize cards show relationship
    /// IndexInJoining - index of the current card in this relationship 
    /// </summary>
    public class AttributeJoiningInfo
    {
        public int JoiningSize { get; private set; }
        public int IndexInJoining { get; private set; }

        /// <summary>
        /// Both values are stored as given; the constructor checks no range, so a zero JoiningSize
        /// or an index beyond it is kept.
        /// </summary>
        public AttributeJoiningInfo(int joiningSize, int indexInJoining)
        {
            JoiningSize = joiningSize;
            IndexInJoining = indexInJoining;
        }

        /// <summary>
        /// Value equality on both fields; two infos with the same size and index compare equal
        /// regardless of identity.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as AttributeJoiningInfo;
            return other != null &&
                   other.JoiningSize == this.JoiningSize &&
                   other.IndexInJoining == this.IndexInJoining;
        }
        public override int GetHashCode() => JoiningSize.GetHashCode() ^ IndexInJoining.GetHashCode();
    }
}
