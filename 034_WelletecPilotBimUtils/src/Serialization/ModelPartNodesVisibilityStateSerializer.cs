/*
 * Stores the node visibility of each model part on a stream with protobuf-net, wrapping the list
 * in a file record that carries a version. Serialize copies each state's part id and its hidden
 * and visible-children id lists into private DTOs. Deserialize rejects any other version and
 * rebuilds the states, reading missing lists as empty ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using ProtoBuf;

namespace Welletec.Pilot.BimUtils.Serialization
{
    public static class ModelPartNodesVisibilityStateSerializer
    {
        /// <summary>
        /// This value is written into every file and checked on read. A stored value other than
        /// this one makes Deserialize throw, so raising it makes files already written unreadable.
        /// </summary>
        private const int VERSION = 1;

        [ProtoContract]
        internal class FileDto
        {
            [ProtoMember(1)]
            public int Version { get; set; }
            [ProtoMember(2)]
            public List<ModelPartDto> ModelParts { get; set; }
        }
        
        [ProtoContract]
        internal class ModelPartDto
        {
            [ProtoMember(1)]
            public Guid Id { get; set; }
            [ProtoMember(2)]
            public List<Guid> Hidden { get; set; }
            [ProtoMember(3)]
            public List<Guid> VisibleChildren { get; set; }
        }
        
        public static void Serialize(Stream stream, IList<ModelPartNodesVisibilityState> states)
        {
            var file = new FileDto
            {
                Version = VERSION,
                ModelParts = new List<ModelPartDto>()
            };

            // A null states list still produces a file that holds the version and an empty part
            // list.
            if (states != null)
            {
                foreach (var state in states)
                {
                    file.ModelParts.Add(new ModelPartDto
                    {
                        Id = state.ModelPartId,
                        Hidden = state.HiddenNodesIds,
                        VisibleChildren = state.VisibleChildrenNodesIds 
                    });
                }
            }

            Serializer.Serialize(stream, file);
        }

        public static List<ModelPartNodesVisibilityState> Deserialize(Stream stream)
        {
            var dto = Serializer.Deserialize<FileDto>(stream);
            if (dto.Version != VERSION)
            {
                throw new InvalidDataException($"Unsupported nodes visibility state version: {dto.Version}");
            }

            var res = new List<ModelPartNodesVisibilityState>();
            // A file may carry no part list, and null is read as no parts, just as null id lists
            // are read as empty lists below.
            if (dto.ModelParts == null)
                return res;
            
            foreach (var modelPartDto in dto.ModelParts)
            {
                    res.Add(new ModelPartNodesVisibilityState(modelPartDto.Id,
                        modelPartDto.Hidden ?? new List<Guid>(),
                        modelPartDto.VisibleChildren ?? new List<Guid>()));
            }

            return res;
        }
    }
}
