namespace Welletec.Pilot.DataClasses
{
    using System;

    public static class ByteExtensions
    {
        /// <summary>
        /// Получает значение бита по позиции <paramref name="pos"/>
        /// </summary>
        /// <param name="b"><see cref="byte"/></param>
        /// <param name="pos">Позиция бита</param>
        /// <returns>Значение бита на позиции</returns>
        public static bool IsBitSet(this byte b, int pos)
        {
            // Position 0 is the least significant bit. Positions outside 0–7 would address bits a
            // byte does not have.
            if (pos < 0 || pos > 7)
                throw new ArgumentOutOfRangeException("pos", "Index must be in the range of 0-7.");

            return (b & (1 << pos)) != 0;
        }

        /// <summary>
        /// Устанавливает бит <paramref name="value"/> на позиции <paramref name="pos"/>
        /// </summary>
        /// <param name="b"><see cref="byte"/></param>
        /// <param name="pos">Позиция</param>
        /// <param name="value">Выставляемое значение</param>
        /// <returns><see cref="byte"/></returns>
        public static byte SetBit(this byte b, int pos, bool value)
        {
            if (pos < 0 || pos > 7)
                throw new ArgumentOutOfRangeException("pos", "Index must be in the range of 0-7.");

            // Returns a new byte rather than changing the argument, so the caller must use the
            // result. SetBit(0x00, 3, true) gives 0x08.
            return value ? (byte)(b | (1 << pos)) : (byte)(b & ~(1 << pos));
        }
    }
}
