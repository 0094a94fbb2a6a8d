/*
 * Builds a read-only, marshal-by-reference snapshot of a client object that a plugin can read
 * across application domains. The full constructor copies scalar values, wraps the type, creator
 * and files in their own plugin wrappers, and maps the client state enums to SDK enums through two
 * switch helpers. The lighter constructor fills only the identifiers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.CrossDomainCoreTypes;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public class PluginDataObject:MarshalByRefObject,SDK.IDataObject
    {
        public PluginDataObject(ClientCore.IObject @object)
        {
            if (@object == null)
                throw new ArgumentNullException("object");

            Id = @object.Id;
            Created = @object.Created;
            // The explicit cast throws InvalidCastException if the client attributes are any other
            // dictionary type.
            Attributes = (Core.ReadOnlyDictionary<string, object>)@object.Attributes;
            DisplayName = @object.DisplayName;
            Type = new PluginDataType(@object.Type);
            Creator = new PluginDataPerson(@object.Creator);
            // ReadOnlyCollection wraps the cast list rather than copying it, so the children seen
            // here follow that list.
            Children = new ReadOnlyCollection<Guid>((IList<Guid>)@object.Children.Tree);
            // An object with no parent reports Guid.Empty as its parent id.
            ParentId = @object.Parent == null ? Guid.Empty : @object.Parent.Id;
            State = SetDataState(@object.DataState);
            SynchronizationState = SetSynchronizationState(@object.SynchronizationState);
            // Files are wrapped eagerly into a new list, so the snapshot keeps its own list of
            // file wrappers.
            var pFiles = new List<SDK.IFile>(@object.Files.Select(f => new PluginDataFile(f)));
            Files = pFiles.AsReadOnly();
        }

        /// <summary>
        /// Only Id and ParentId are set; every other property stays at its default, null for
        /// references and DateTime.MinValue for Created.
        /// </summary>
        public PluginDataObject(Core.NObject @object)
        {
            if (@object == null)
                throw new ArgumentNullException("object");

            Id = @object.Id;
            ParentId = @object.ParentId;
        }

        public Guid Id { get; private set; }

        public Guid ParentId { get; private set; }

        public DateTime Created { get; private set; }

        public IDictionary<string, object> Attributes { get; private set; }

        public string DisplayName { get; private set; }

        public SDK.IType Type { get; private set; }

        public SDK.IPerson Creator { get; private set; }

        public ReadOnlyCollection<Guid> Children { get; private set; }

        public SDK.DataState State { get; private set; }

        public SDK.SynchronizationState SynchronizationState { get; private set; }

        public ReadOnlyCollection<SDK.IFile> Files { get; private set; }

        /// <summary>
        /// Maps each client data state to the SDK member of the same name; any other value throws
        /// ArgumentOutOfRangeException, so an unmapped client state makes construction fail.
        /// </summary>
        private SDK.DataState SetDataState(ClientCore.DataState coreState)
        {
            switch (coreState)
            {
                case ClientCore.DataState.None:
                    {
                        return SDK.DataState.None;
                    }
                case ClientCore.DataState.Queued:
                    {
                        return SDK.DataState.Queued;
                    }
                case ClientCore.DataState.NotLoaded:
                    {
                        return SDK.DataState.NotLoaded;
                    }
                case ClientCore.DataState.Loaded:
                    {
                        return SDK.DataState.Loaded;
                    }
                default:
                    throw new ArgumentOutOfRangeException("DataState");
            }
        }

        /// <summary>
        /// Same one-to-one mapping for synchronization states: None, Changed and InSync; anything
        /// else throws.
        /// </summary>
        private SDK.SynchronizationState SetSynchronizationState(ClientCore.SynchronizationState coreState)
        {
            switch (coreState)
            {
                case ClientCore.SynchronizationState.None:
                    {
                        return SDK.SynchronizationState.None;
                    }
                case ClientCore.SynchronizationState.Changed:
                    {
                        return SDK.SynchronizationState.Changed;
                    }
                case ClientCore.SynchronizationState.InSync:
                    {
                        return SDK.SynchronizationState.InSync;
                    }
                default:
                    throw new ArgumentOutOfRangeException("SetSynchronizationState");
            }
        }
    }
}
