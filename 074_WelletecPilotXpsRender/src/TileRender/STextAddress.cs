using System;

namespace Welletec.Pilot.XpsRender.TileRender
{
    /// <summary>
    /// Orders positions on a page by block, then line, then character, the reading order used for
    /// selection.
    /// </summary>
    public readonly struct STextAddress : IComparable<STextAddress>, IEquatable<STextAddress>
    {
        public readonly int BlockIndex;
        public readonly int LineIndex;
        public readonly int CharacterIndex;

        public STextAddress(int blockIndex, int lineIndex, int characterIndex)
        {
            BlockIndex = blockIndex;
            LineIndex = lineIndex;
            CharacterIndex = characterIndex;
        }

        /// <summary>
        /// Relies on the operators giving a total order consistent with equality.
        /// </summary>
        public int CompareTo(STextAddress other)
        {
            if (this < other)
                return -1;

            if (this > other)
                return 1;

            return 0;
        }

        public static bool operator >(STextAddress first, STextAddress second)
        {
            if (first.BlockIndex > second.BlockIndex)
                return true;
            if (first.BlockIndex < second.BlockIndex)
                return false;
            if (first.LineIndex > second.LineIndex)
                return true;
            if (first.LineIndex < second.LineIndex)
                return false;
            return first.CharacterIndex > second.CharacterIndex;
        }

        public static bool operator >=(STextAddress first, STextAddress second)
        {
            if (first.BlockIndex > second.BlockIndex)
                return true;
            if (first.BlockIndex < second.BlockIndex)
                return false;
            if (first.LineIndex > second.LineIndex)
                return true;
            if (first.LineIndex < second.LineIndex)
                return false;
            return first.CharacterIndex >= second.CharacterIndex;
        }

        public static bool operator <(STextAddress first, STextAddress second)
        {
            if (first.BlockIndex > second.BlockIndex)
                return false;
            if (first.BlockIndex < second.BlockIndex)
                return true;
            if (first.LineIndex > second.LineIndex)
                return false;
            if (first.LineIndex < second.LineIndex)
                return true;
            if (first.CharacterIndex < second.CharacterIndex)
                return true;

            return false;
        }

        public static bool operator <=(STextAddress first, STextAddress second)
        {
            if (first.BlockIndex > second.BlockIndex)
                return false;
            if (first.BlockIndex < second.BlockIndex)
                return true;
            if (first.LineIndex > second.LineIndex)
                return false;
            if (first.LineIndex < second.LineIndex)
                return true;
            if (first.CharacterIndex <= second.CharacterIndex)
                return true;

            return false;
        }

        public static bool operator ==(STextAddress first, STextAddress second)
        {
            return first.CharacterIndex == second.CharacterIndex &&
                   first.LineIndex == second.LineIndex &&
                   first.BlockIndex == second.BlockIndex;
        }

        public static bool operator !=(STextAddress first, STextAddress second)
        {
            return first.CharacterIndex != second.CharacterIndex ||
                   first.LineIndex != second.LineIndex ||
                   first.BlockIndex != second.BlockIndex;
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so this is (B*1089) ^ (L*33) ^ C; e.g.
            // (1,2,3) gives 1089 ^ 66 ^ 3 = 1146.
            return BlockIndex * 33 * 33 ^ LineIndex * 33 ^ CharacterIndex;
        }

        /// <summary>
        /// Returns the next character position in reading order, or null past the last block.
        /// </summary>
        public STextAddress? Increment(STextPage page)
        {
            int blockIndex = BlockIndex;
            int lineIndex = LineIndex;
            int characterIndex = CharacterIndex + 1;

            // Moving past the last character wraps to the start of the next line.
            while (page[blockIndex][lineIndex].Count <= characterIndex)
            {
                characterIndex = 0;
                ++lineIndex;

                // Checked after the line wrap, so a wrap off the last line also moves to the next
                // block.
                while (page[blockIndex].Count <= lineIndex)
                {
                    lineIndex = 0;
                    ++blockIndex;

                    // Steps repeat until a character is found, so empty lines and blocks are
                    // skipped.
                    if (page.Count <= blockIndex)
                    {
                        return null;
                    }
                }
            }

            return new STextAddress(blockIndex, lineIndex, characterIndex);
        }

        public bool Equals(STextAddress other)
        {
            return CharacterIndex == other.CharacterIndex && LineIndex == other.LineIndex &&
                   BlockIndex == other.BlockIndex;
        }

        public override bool Equals(object other)
        {
            if (other is STextAddress address)
            {
                return this.Equals(address);
            }

            return false;
        }
    }
}
