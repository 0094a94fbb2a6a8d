/*
 * Copies every member of an IType into a serializable object whose get-only properties are
 * assigned once, in the constructor, and never change afterwards. Numbers, flags, strings, the
 * kind and the state machine id are copied by value. The icon byte array is the source's own
 * array, so edits to its bytes show in both objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK.DataObjectWrappers
{
    /// <summary>
    /// Copy of a type. The attribute lists are the source's own collections, not copies.
    /// </summary>
    [Serializable]
    public class PlgType : IType
    {
        public PlgType(IType type)
        {
            // A null source leaves every property at its default.
            if (type == null)
                return;

            Id = type.Id;
            Name = type.Name;
            Title = type.Title;
            Sort = type.Sort;
            HasFiles = type.HasFiles;
            Children = type.Children;
            Attributes = type.Attributes;
            DisplayAttributes = type.DisplayAttributes;
            SvgIcon = type.SvgIcon;
            IsMountable = type.IsMountable;
            Kind = type.Kind;
            IsDeleted = type.IsDeleted;
            IsService = type.IsService;
            IsProject = type.IsProject;
            IsVisibleOnStorage = type.IsVisibleOnStorage;
            Configuration = type.Configuration;
            StateMachineId = type.StateMachineId;
        }

        /// <summary>
        /// Get-only auto-properties can be set only in a constructor, so the copy keeps whatever
        /// the source held at construction time.
        /// </summary>
        public int Id { get; }
        public string Name { get; }
        public string Title { get; }
        public int Sort { get; }
        public bool HasFiles { get; }
        public ReadOnlyCollection<int> Children { get; }
        public ReadOnlyCollection<IAttribute> Attributes { get; }
        /// <summary>
        /// The source's sequence object itself is kept and not enumerated here, so a lazy sequence
        /// is evaluated each time a caller enumerates it, not at copy time.
        /// </summary>
        public IEnumerable<IAttribute> DisplayAttributes { get; }
        public byte[] SvgIcon { get; }
        public bool IsMountable { get; }
        public TypeKind Kind { get; }
        public bool IsDeleted { get; }
        public bool IsService { get; }
        public bool IsProject { get; }
        public bool IsVisibleOnStorage { get; }
        public string Configuration { get; }
        public Guid StateMachineId { get; }
    }
}
