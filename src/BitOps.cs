namespace BELNONIA
{
    /// <summary>
    /// 深い意味は無い。
    /// </summary>
    class BitOps
    {
        // BIT_WIDTH
        static readonly int CHAR_BITS = 8;

        /// <summary>
        /// unsigned int型 , ビット演算
        /// </summary>
        /// <param name="d"></param>
        /// <param name="bit_pos"></param>
        /// <param name="bit_width"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        public static uint ReplaceBits(uint d, int bit_pos, int bit_width, int x)
        {
            // The mask keeps the low bit_width bits. Multiplication binds tighter than the shift,
            // so this is 0xFFFFFFFF >> (32 - bit_width); for a width of 4 the mask is 0xF.
            uint mask = 0xFFFFFFFF >> 4 * CHAR_BITS - bit_width;
            // The field is cleared first, then x is masked to the width and shifted in, so extra
            // high bits of x never reach neighbouring fields. For example, ReplaceBits(0xABCD, 4,
            // 8, 0x12) clears bits 4..11 to give 0xA00D, then ORs in 0x120 to give 0xA12D.
            d = d & ~(mask << bit_pos) | (((uint)x & mask) << bit_pos);
            return d;
        }

        /// <summary>
        /// unsigned short型 , ビット演算
        /// </summary>
        /// <param name="d"></param>
        /// <param name="s"></param>
        /// <param name="w"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        public static ushort ReplaceBits(ushort d, int s, int w, int x)
        {
            // The work is done in 32 bits and the result is cast back, so any field placed above
            // bit 15 is dropped.
            return (ushort)ReplaceBits((uint)d, s, w, x);
        }

        /// <summary>
        /// unsigned char型 , ビット演算
        /// </summary>
        /// <param name="d"></param>
        /// <param name="s"></param>
        /// <param name="w"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        public static byte ReplaceBits(byte d, int s, int w, int x)
        {
            // As with the ushort overload, bits above bit 7 are lost in the cast back to byte.
            return (byte)ReplaceBits((uint)d, s, w, x);
        }

        /// <summary>
        /// unsigned int型 , ビット演算
        /// </summary>
        /// <param name="d"></param>
        /// <param name="bit_pos"></param>
        /// <param name="bit_width"></param>
        /// <returns></returns>
        public static int GetBits(uint d, int bit_pos, int bit_width)
        {
            uint mask = 0xFFFFFFFF >> 4 * CHAR_BITS - bit_width;
            // The field is masked in place and then shifted down to bit 0. For example,
            // GetBits(0xABCD, 4, 8) returns 0xBC.
            return (int)((d & (mask << bit_pos)) >> bit_pos);
        }

        /// <summary>
        /// unsigned short型 , ビット演算
        /// </summary>
        /// <param name="d"></param>
        /// <param name="s"></param>
        /// <param name="w"></param>
        /// <returns></returns>
        public static int GetBits(ushort d, int s, int w)
        {
            // Widening to uint keeps the value, so this gives the same result as the uint
            // overload.
            return GetBits((uint)d, s, w);
        }

        /// <summary>
        /// unsigned char型 , ビット演算
        /// </summary>
        /// <param name="d"></param>
        /// <param name="s"></param>
        /// <param name="w"></param>
        /// <returns></returns>
        public static int GetBits(byte d, int s, int w)
        {
            return GetBits((uint)d, s, w);
        }
    }
}
