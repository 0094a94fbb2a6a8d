using System.Diagnostics;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Attribute of a metadata type. Binary wire contract: the ProtoMember numbers must stay
    /// stable.
    /// </summary>
    [ProtoContract]
    [DebuggerDisplay("Name = {Name} Type = {Type}")]
    public class MAttribute : INAttribute
    {
        [ProtoMember(1)]
        public string Name { get; set; }

        [ProtoMember(2)]
        public string Title { get; set; }

        [ProtoMember(3)]
        public bool Obligatory { get; set; }

        [ProtoMember(4)]
        public int DisplaySortOrder { get; set; }

        [ProtoMember(5)]
        public bool ShowInTree { get; set; }

        [ProtoMember(6)]
        public bool IsService { get; set; }

        /// <summary>
        /// XML configuration of the attribute; DMetadataCache restores it after reading.
        /// </summary>
        [ProtoMember(7)]
        public string Configuration { get; set; }

        [ProtoMember(8)]
        public MAttrType Type { get; set; }

        [ProtoMember(9)]
        public int DisplayHeight { get; set; }

        [ProtoMember(10)]
        public bool JoinWithPrevious { get; set; }

        /// <summary>
        /// Another name for JoinWithPrevious: the attribute joins the group of the one before it.
        /// </summary>
        public bool InGroup => JoinWithPrevious;

        [ProtoMember(11)]
        public AttributeUniquenessType UniquenessType { get; set; }

        [ProtoMember(12)]
        public string[] EditableForPositionsSource { get; set; }

        [ProtoMember(13)]
        public string GroupTitle { get; set; }

        [ProtoMember(14)]
        public bool IgnoreIndex { get; set; }

        /// <summary>
        /// The positions array is copied, so editing the clone's array leaves this one alone.
        /// </summary>
        public MAttribute Clone()
        {
            var clone = (MAttribute)MemberwiseClone();
            clone.EditableForPositionsSource = (string[])EditableForPositionsSource?.Clone();
            return clone;
        }
    }
}
