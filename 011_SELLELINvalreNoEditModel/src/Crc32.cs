/*
 * Builds the 256-entry lookup table once, when the class is first used. Compute then handles one
 * byte per step: it starts from all ones, indexes the table by the low byte XOR the input, shifts
 * right eight bits and inverts at the end.
 */
namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) of a byte array, for the CRC32 functoid.
    /// </summary>
    public static class Crc32
    {
        private static readonly uint[] table = CreateTable();

        private static uint[] CreateTable()
        {
            uint[] t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                // Eight shifts per entry, one for each bit of the index byte.
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[i] = c;
            }
            return t;
        }

        public static uint Compute(byte[] bytes)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in bytes)
                crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            // The final inversion means an empty array gives 0, since ~0xFFFFFFFF is 0.
            return ~crc;
        }
    }
}
