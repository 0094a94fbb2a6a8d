/*
 * Packs an object's state, type id, position id and own access records into a versioned byte blob,
 * and later works out a subject's effective access from that blob plus ancestor records. Write
 * produces the blob through the Writer struct. Calc and ReadInheritableRecords parse it with the
 * Reader struct in the same field order, so the writer and both readers must change together, and
 * VERSION must be raised when the layout changes. SplitAncestors divides an object's context ids
 * into a below chain and an above chain. Calc likewise takes below and above chains from
 * IAncestorRecords, gathers allow and deny bits separately, and subtracts deny at the end.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Compact binary encoding of an object's own access records plus its state and type.
    /// Ancestor records are supplied separately when the effective access is calculated.
    /// </summary>
    internal static class AccessBlob
    {
        /// <summary>
        /// Layout version. The reader throws InvalidOperationException on a mismatch.
        /// </summary>
        private const byte VERSION = 3;

        /// <summary>
        /// Flag byte bits: bit 0 marks a deny record, bit 1 says a ValidThrough tick value follows,
        /// bit 2 says a type id list follows, and bits 3 to 4 hold the inheritance value.
        /// </summary>
        private const byte RECORD_DENY = 0x01;
        private const byte RECORD_HAS_VALID_THROUGH = 0x02;
        private const byte RECORD_HAS_TYPE_IDS = 0x04;
        /// <summary>
        /// The inheritance value is shifted into bits 3 and 4, so a value of 2 is stored as 0x10;
        /// the two-bit mask 0x18 limits what is read back to values 0 to 3.
        /// </summary>
        private const int RECORD_INHERITANCE_SHIFT = 3;
        private const byte RECORD_INHERITANCE_MASK = 0x03 << RECORD_INHERITANCE_SHIFT;

        /// <summary>
        /// Shared read-only result returned by ReadInheritableRecords when the object has nothing to
        /// contribute; avoids allocating an empty list per object.
        /// </summary>
        public static readonly IReadOnlyList<AccessRecord> NoRecords = new AccessRecord[0];

        /// <summary>
        /// Serializes obj.Access together with StateInfo.State, TypeId and StateInfo.PositionId.
        /// Layout (v3):
        ///   byte      version
        ///   byte      state
        ///   varint    typeId
        ///   varint    stateInfo.PositionId
        ///   varint    access record count
        ///   per record: varint orgUnitId, byte accessLevel, byte flags (deny, validThrough, typeIds, inheritance),
        ///               [int64 validThroughTicks], [varint typeIds.Length, varint typeId...]
        /// </summary>
        public static byte[] Write(INObject obj)
        {
            // Writer is a mutable struct held in this local, so every append updates this one
            // copy.
            var writer = new Writer();
            writer.WriteByte(VERSION);
            writer.WriteByte((byte)obj.StateInfo.State);
            // TypeId and PositionId are zigzag varints, so small values of either sign take a
            // single byte.
            writer.WriteInt32(obj.TypeId);
            writer.WriteInt32(obj.StateInfo.PositionId);

            var records = obj.Access;
            // The record count goes first as a plain varint so the reader knows how many records
            // to parse; records keep the order of obj.Access.
            writer.WriteCount(records.Count);
            for (int i = 0; i < records.Count; i++)
                WriteRecord(ref writer, records[i]);

            // ToArray copies only the used bytes, so the result carries no spare capacity from
            // buffer growth.
            return writer.ToArray();
        }

        /// <summary>
        /// Splits obj.Context into two chains: below, whose records are always merged, and above,
        /// of whose records only Inheritance==InheritWholeSubtree ones are merged.
        /// </summary>
        public static void SplitAncestors(INObject obj, List<Guid> below, List<Guid> above)
        {
            // Both lists are cleared first, so callers can reuse the same lists across objects.
            below.Clear();
            above.Clear();

            var context = obj.Context;
            var secretParentId = obj.SecretInfo.SecretParentId;
            // An object that is its own secret parent puts its whole context in the above chain
            // and leaves below empty.
            if (obj.Id == secretParentId)
            {
                for (int i = 0; i < context.Count; i++)
                    above.Add(context[i]);
                return;
            }

            // The last occurrence of secretParentId separates the two chains; it and everything after it go below.
            int terminator = -1;
            // With an empty secret parent id, or one that is not in the context, terminator stays
            // -1 and every context id goes below.
            if (secretParentId != Guid.Empty)
            {
                for (int i = context.Count - 1; i >= 0; i--)
                {
                    if (context[i] == secretParentId)
                    {
                        terminator = i;
                        break;
                    }
                }
            }

            // Example: context [A, B, S, C] with secret parent S gives terminator 2, so above is
            // [A, B] and below is [S, C].
            for (int i = 0; i < context.Count; i++)
            {
                if (i < terminator)
                    above.Add(context[i]);
                else
                    below.Add(context[i]);
            }
        }

        /// <summary>
        /// Optional parts are written only when they differ from their defaults: ValidThrough only
        /// when it is not DateTime.MaxValue, and type ids only when the array is non-empty. The
        /// flag bits tell the reader which parts follow.
        /// </summary>
        private static void WriteRecord(ref Writer writer, AccessRecord record)
        {
            var access = record.Access;

            byte flags = 0;
            if (access.Type == AccessType.Deny)
                flags |= RECORD_DENY;
            if (access.ValidThrough != DateTime.MaxValue)
                flags |= RECORD_HAS_VALID_THROUGH;
            var typeIds = access.TypeIds;
            if (typeIds != null && typeIds.Length > 0)
                flags |= RECORD_HAS_TYPE_IDS;
            flags |= (byte)((int)access.Inheritance << RECORD_INHERITANCE_SHIFT);

            // The field order here (org unit, level, flags, then the optional parts) must match
            // ReadAndAccumulate and ReadInheritableRecords exactly.
            writer.WriteInt32(record.OrgUnitId);
            writer.WriteByte((byte)access.AccessLevel);
            writer.WriteByte(flags);

            // ValidThrough is stored as raw ticks and rebuilt with new DateTime(ticks), so its
            // DateTimeKind is not kept.
            if ((flags & RECORD_HAS_VALID_THROUGH) != 0)
                writer.WriteInt64(access.ValidThrough.Ticks);
            if ((flags & RECORD_HAS_TYPE_IDS) != 0)
            {
                writer.WriteCount(typeIds.Length);
                foreach (var typeId in typeIds)
                    writer.WriteInt32(typeId);
            }
        }

        /// <summary>
        /// Evaluates the effective access for the subject from the ancestor records and the object's own records
        /// in one streaming pass.
        /// </summary>
        public static AccessLevel Calc(BytesRef blob, IAccessSubject subject, IAncestorRecords ancestors)
        {
            // The version byte is checked first, so a blob in another layout throws before any of
            // its other bytes are interpreted.
            var reader = new Reader(blob);
            var version = reader.ReadByte();
            if (version != VERSION)
                throw new InvalidOperationException("Неизвестная версия блока прав " + version +
                    ", ожидается " + VERSION + ". " + "Индекс собран другой версией: требуется " +
                    20260906 + ".");

            // The header is read up front because state and position id drive the early returns
            // below, and typeId is the filter value for every record.
            var state = (ObjectState)reader.ReadByte();
            var typeId = reader.ReadInt32();
            var positionId = reader.ReadInt32();

            // State is checked before the subject, so permanently deleted objects give 255 even to
            // deleted subjects.
            if (state == ObjectState.DeletedPermanently)
                return (AccessLevel)255;

            // A deleted subject is granted nothing and an administrator is granted everything.
            if (subject.IsDeleted)
                return AccessLevel.None;
            if (subject.IsAdmin)
                return (AccessLevel)255;

            // In the recycle bin only the subject matching the stored position gets access, and ACL
            // records are ignored.
            if (state == ObjectState.InRecycleBin)
                return subject.IsMatch(positionId) ? (AccessLevel)199 : AccessLevel.None;

            // One timestamp serves the whole evaluation, so every record is compared against the
            // same moment. A record whose ValidThrough equals now still applies, because only
            // earlier dates are skipped.
            var now = DateTime.UtcNow;
            var allow = AccessLevel.None;
            var deny = AccessLevel.None;

            // Below chains contribute every record they hand over, whatever its inheritance value.
            for (int chain = 0; chain < ancestors.BelowCount; chain++)
            {
                var above = ancestors.Below(chain);
                // The chain did not decode - fail closed with None.
                if (above == null)
                    return AccessLevel.None;

                for (int i = 0; i < above.Count; i++)
                    Accumulate(above[i].OrgUnitId, above[i].Access, subject, typeId, now, ref allow, ref deny);
            }

            // A null chain here also ends the evaluation with None, even if earlier chains already
            // granted bits.
            for (int chain = 0; chain < ancestors.AboveCount; chain++)
            {
                var above = ancestors.Above(chain);
                if (above == null)
                    return AccessLevel.None;

                for (int i = 0; i < above.Count; i++)
                {
                    var record = above[i];
                    // Only enforced records pass down from this chain.
                    if (record.Access.Inheritance != AccessInheritance.InheritWholeSubtree)
                        continue;

                    Accumulate(record.OrgUnitId, record.Access, subject, typeId, now, ref allow, ref deny);
                }
            }

            // The object's own records come last and are decoded straight from the blob, without
            // building AccessRecord objects.
            var recordsCount = reader.ReadCount();
            for (int i = 0; i < recordsCount; i++)
                ReadAndAccumulate(ref reader, subject, typeId, now, ref allow, ref deny);

            // Deny wins bit by bit wherever it came from: allow 7 with deny 4 gives 7 & ~4 = 3.
            var accessLevel = (AccessLevel)((byte)allow & ~(byte)deny);

            // In Frozen state only bits 4 and 8 (View and Freeze) of the result survive.
            if (state == ObjectState.Frozen)
                accessLevel &= (AccessLevel)12;

            return accessLevel;
        }

        /// <summary>
        /// Every field of the record is consumed before any check, because returning early would
        /// leave the reader misaligned for the next record.
        /// </summary>
        private static void ReadAndAccumulate(
            ref Reader reader,
            IAccessSubject subject,
            int typeId,
            DateTime now,
            ref AccessLevel allow,
            ref AccessLevel deny)
        {
            var orgUnitId = reader.ReadInt32();
            var accessLevel = (AccessLevel)reader.ReadByte();
            var flags = reader.ReadByte();

            var validThrough = (flags & RECORD_HAS_VALID_THROUGH) != 0
                ? new DateTime(reader.ReadInt64())
                : DateTime.MaxValue;

            var typeFilterMatches = true;
            if ((flags & RECORD_HAS_TYPE_IDS) != 0)
            {
                var count = reader.ReadCount();
                typeFilterMatches = false;
                // The loop does not stop at the first match, so all type ids are read and the
                // position ends just after this record.
                for (int i = 0; i < count; i++)
                {
                    if (reader.ReadInt32() == typeId)
                        typeFilterMatches = true;
                }
            }

            if (!typeFilterMatches)
                return;
            // An expired record, a type mismatch or a non-matching org unit each drop the record,
            // leaving allow and deny unchanged.
            if (validThrough < now)
                return;
            if (!subject.IsMatch(orgUnitId))
                return;

            if ((flags & RECORD_DENY) != 0)
                deny |= accessLevel;
            else
                allow |= accessLevel;
        }

        /// <summary>
        /// Applies the same rules as ReadAndAccumulate to an already decoded Access; a null or
        /// empty TypeIds array places no type restriction.
        /// </summary>
        private static void Accumulate(
            int orgUnitId,
            Access access,
            IAccessSubject subject,
            int typeId,
            DateTime now,
            ref AccessLevel allow,
            ref AccessLevel deny)
        {
            // A record only applies to subjects matching its org unit.
            if (!subject.IsMatch(orgUnitId))
                return;
            if (access.ValidThrough < now)
                return;
            var typeIds = access.TypeIds;
            if (typeIds != null && typeIds.Length > 0 && Array.IndexOf(typeIds, typeId) < 0)
                return;

            if (access.Type == AccessType.Deny)
                deny |= access.AccessLevel;
            else
                allow |= access.AccessLevel;
        }

        /// <summary>
        /// Decodes only the inheritable (Inheritance != None) records. Same byte format as Calc's inner loop.
        /// </summary>
        public static IReadOnlyList<AccessRecord> ReadInheritableRecords(BytesRef blob)
        {
            var reader = new Reader(blob);
            var version = reader.ReadByte();
            if (version != VERSION)
                throw new InvalidOperationException("Неизвестная версия блока прав " + version +
                    ", ожидается " + VERSION + ". " + "Индекс собран другой версией: требуется " +
                    20260906 + ".");

            // The header values are read only to move past them; records are the sole output.
            reader.ReadByte(); // state
            reader.ReadInt32(); // typeId
            reader.ReadInt32(); // positionId

            var count = reader.ReadCount();
            List<AccessRecord> inheritable = null;

            // Each record is read in full before the inheritance check, which keeps the reader
            // aligned even for records that are dropped.
            for (int i = 0; i < count; i++)
            {
                var orgUnitId = reader.ReadInt32();
                var accessLevel = (AccessLevel)reader.ReadByte();
                var flags = reader.ReadByte();

                var validThrough = (flags & RECORD_HAS_VALID_THROUGH) != 0
                    ? new DateTime(reader.ReadInt64())
                    : DateTime.MaxValue;

                int[] typeIds = null;
                if ((flags & RECORD_HAS_TYPE_IDS) != 0)
                {
                    var typeCount = reader.ReadCount();
                    typeIds = new int[typeCount];
                    for (int j = 0; j < typeCount; j++)
                        typeIds[j] = reader.ReadInt32();
                }

                // Only this method looks at the inheritance bits; Calc's pass over the object's
                // own records ignores them.
                var inheritance = (AccessInheritance)((flags & RECORD_INHERITANCE_MASK) >> RECORD_INHERITANCE_SHIFT);
                if (inheritance == AccessInheritance.None)
                    continue;

                var type = (flags & RECORD_DENY) != 0 ? AccessType.Deny : AccessType.Allow;

                // The list is created at the first kept record, with capacity count - i, the most
                // records that can still be kept. For example, 5 records with the first kept at
                // index 2 reserve 3 slots.
                inheritable = inheritable ?? new List<AccessRecord>(count - i);
                // The blob stores only the org unit id and the access, so the other two
                // constructor arguments are filled with 0 and Guid.Empty.
                inheritable.Add(new AccessRecord(
                    orgUnitId,
                    0,
                    Guid.Empty,
                    new Access(accessLevel, validThrough, inheritance, type, typeIds)));
            }

            // Objects with no inheritable records all get the same shared NoRecords instance.
            return inheritable ?? NoRecords;
        }

        /// <summary>Append-only encoder for the ACL blob; ToArray yields a buffer that exactly matches Length.</summary>
        private struct Writer
        {
            /// <summary>
            /// Null until the first write; Ensure allocates it lazily.
            /// </summary>
            private byte[] _buffer;
            /// <summary>
            /// Number of bytes written so far; bytes in _buffer past this point are unused
            /// capacity.
            /// </summary>
            private int _length;

            public void WriteByte(byte value)
            {
                Ensure(1);
                _buffer[_length++] = value;
            }

            public void WriteCount(int value)
            {
                // Counts are non-negative and written as unsigned varints without zigzag, so they
                // must be read back with ReadCount, not ReadInt32.
                WriteVarUInt32((uint)value);
            }

            public void WriteInt32(int value)
            {
                // Zigzag maps signed values onto unsigned ones before varint encoding: 0→0, -1→1,
                // 1→2, so small negative values also stay short.
                WriteVarUInt32(ZigZag(value));
            }

            public void WriteInt64(long value)
            {
                // Eight fixed bytes, least significant first, matching Reader.ReadInt64.
                Ensure(8);
                for (int i = 0; i < 8; i++)
                {
                    _buffer[_length++] = (byte)(value >> (i * 8));
                }
            }

            private void WriteVarUInt32(uint value)
            {
                // Five bytes is the longest a 32-bit varint can be, since each byte carries 7
                // bits.
                Ensure(5);
                // Each byte carries the low 7 bits, with the high bit set while more bytes follow;
                // for example, 300 is written as 0xAC, 0x02.
                while (value >= 0x80u)
                {
                    _buffer[_length++] = (byte)(value | 0x80u);
                    value >>= 7;
                }
                _buffer[_length++] = (byte)value;
            }

            private void Ensure(int needed)
            {
                if (_buffer == null)
                {
                    // The first allocation is at least 32 bytes, or larger if a single write needs
                    // more.
                    _buffer = new byte[Math.Max(needed, 32)];
                    return;
                }
                if (_buffer.Length - _length >= needed)
                    return;

                var newLength = _buffer.Length;
                // Capacity doubles until the pending write fits; for example, a 32-byte buffer
                // with 30 bytes used and 5 needed grows to 64.
                while (newLength - _length < needed)
                    newLength *= 2;
                Array.Resize(ref _buffer, newLength);
            }

            public byte[] ToArray()
            {
                var result = new byte[_length];
                if (_length > 0)
                    Array.Copy(_buffer, result, _length);
                return result;
            }

            private static uint ZigZag(int value)
            {
                // value >> 31 is an arithmetic shift that yields all ones for negative values, so
                // -1 becomes (-2) ^ (-1) = 1.
                return (uint)((value << 1) ^ (value >> 31));
            }
        }

        /// <summary>
        /// Allocation-free decoder over a BytesRef.
        /// </summary>
        private struct Reader
        {
            private readonly byte[] _bytes;
            private int _position;

            public Reader(BytesRef blob)
            {
                // Reading starts at blob.Offset, and the layout itself decides where the read
                // ends.
                _bytes = blob.Bytes;
                _position = blob.Offset;
            }

            public byte ReadByte()
            {
                return _bytes[_position++];
            }

            public int ReadCount()
            {
                return (int)ReadVarUInt32();
            }

            public int ReadInt32()
            {
                var value = ReadVarUInt32();
                // Reverses the zigzag mapping: 1 → 0 ^ -1 = -1, and 2 → 1 ^ 0 = 1.
                return (int)(value >> 1) ^ -(int)(value & 1);
            }

            public long ReadInt64()
            {
                long value = 0;
                for (int i = 0; i < 8; i++)
                {
                    value |= (long)_bytes[_position++] << (i * 8);
                }
                return value;
            }

            private uint ReadVarUInt32()
            {
                uint value = 0;
                int shift = 0;
                while (true)
                {
                    var b = _bytes[_position++];
                    // Each byte adds its low 7 bits at the next 7-bit position, until a byte
                    // without the high bit ends the value.
                    value |= (b & 0x7fu) << shift;
                    if ((b & 0x80) == 0)
                        return value;
                    shift += 7;
                }
            }
        }
    }
}
