/*
 * Saves which model parts are loaded and which are not as a protobuf record with a version and two
 * id lists, and restores them as (id, loaded) pairs. Deserialize returns all loaded ids before all
 * unloaded ones, so the order of a mixed input is not kept.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Welletec.Pilot.BimUtils.Serialization
{
    public static class ModelPartsLoadedStatesSerializer
    {
        private const int VERSION = 1;

        [ProtoContract]
        internal class FileDto
        {
            [ProtoMember(1)]
            public int Version { get; set; }
            [ProtoMember(2)]
            public List<Guid> Loaded { get; set; }
            [ProtoMember(3)]
            public List<Guid> Unloaded { get; set; }
        }

        public static void Serialize(Stream stream, IEnumerable<(Guid ModelPartId, bool Loaded)> states)
        {
            var file = new FileDto
            {
                Version = VERSION,
                Loaded = new List<Guid>(),
                Unloaded = new List<Guid>()
            };

            // A null sequence still writes a readable file that holds only the version and two
            // empty lists.
            if (states != null)
            {
                foreach (var state in states)
                {
                    var id = state.ModelPartId;
                    // Each pair lands in one of the two lists by its flag, and an id that appears
                    // more than once is stored as often as it appears.
                    if (state.Loaded)
                        file.Loaded.Add(id);
                    else
                        file.Unloaded.Add(id);
                }
            }

            Serializer.Serialize(stream, file);
        }

        public static List<(Guid ModelPartId, bool Loaded)> Deserialize(Stream stream)
        {
            var dto = Serializer.Deserialize<FileDto>(stream);
            // Any version other than the current one throws instead of guessing at the layout.
            if (dto.Version != VERSION)
            {
                throw new InvalidDataException($"Unsupported model parts loaded states version: {dto.Version}");
            }

            // For example, saving [(A, false), (B, true)] reads back as [(B, true), (A, false)].
            var res = new List<(Guid ModelPartId, bool Loaded)>();
            if (dto.Loaded != null)
            {
                foreach (var id in dto.Loaded)
                {
                    res.Add((id, true));
                }
            }

            if (dto.Unloaded != null)
            {
                foreach (var id in dto.Unloaded)
                {
                    res.Add((id, false));
                }
            }

            return res;
        }
    }
}
