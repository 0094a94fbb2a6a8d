using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Object type of the metadata. Binary wire contract: the ProtoMember numbers must stay
    /// stable. Also written by XmlSerializer in configuration files, so it keeps a public
    /// parameterless constructor and settable scalar properties.
    /// </summary>
    [ProtoContract]
    [DebuggerDisplay("Id = {Id} Name = {Name}")]
    public class MType : INType
    {
        /// <summary>
        /// Shared placeholder for a type that is not found; Id 0, empty names and no attributes.
        /// </summary>
        public static readonly INType Null = new MType { Name = string.Empty, Title = string.Empty };

        public MType()
        {
            Children = new List<int>();
            Attributes = new List<MAttribute>();
        }

        [ProtoMember(1)]
        public int Id { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public string Title { get; set; }

        /// <summary>
        /// XML configuration of the type; DMetadataCache restores it after reading.
        /// </summary>
        [ProtoMember(4)]
        public string Configuration { get; set; }

        [ProtoMember(5)]
        public int Sort { get; set; }

        [ProtoMember(6)]
        public bool HasFiles { get; set; }

        [ProtoMember(7)]
        public TypeKind Kind { get; set; }

        [ProtoMember(8)]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Get-only: protobuf-net and XmlSerializer add the decoded items to the instance the
        /// constructor creates.
        /// </summary>
        [ProtoMember(9)]
        public List<int> Children { get; }

        [ProtoMember(10)]
        public List<MAttribute> Attributes { get; }

        [ProtoMember(11)]
        public byte[] Icon { get; set; }

        [ProtoMember(12)]
        public bool IsMountable { get; set; }

        [ProtoMember(13)]
        public bool IsService { get; set; }

        [ProtoMember(14)]
        public bool IsProject { get; set; }

        [ProtoMember(15)]
        public bool IsVisibleOnStorage { get; set; }

        [ProtoMember(16)]
        public Guid StateMachineId { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<int> INType.Children => Children;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<INAttribute> INType.Attributes => Attributes;

        /// <summary>
        /// Deep copy: the child list and every attribute are copied; the icon array is shared.
        /// </summary>
        public MType Clone()
        {
            var clone = new MType
            {
                Id = Id,
                Name = Name,
                Title = Title,
                Configuration = Configuration,
                Sort = Sort,
                HasFiles = HasFiles,
                Kind = Kind,
                IsDeleted = IsDeleted,
                Icon = Icon,
                IsMountable = IsMountable,
                IsService = IsService,
                IsProject = IsProject,
                IsVisibleOnStorage = IsVisibleOnStorage,
                StateMachineId = StateMachineId
            };
            clone.Children.AddRange(Children);
            clone.Attributes.AddRange(Attributes.Select(x => x.Clone()));
            return clone;
        }
    }
}
