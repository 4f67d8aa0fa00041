// Stands in for Org.BouncyCastle.Crypto.Digests.GOST34311Digest of the vendor's BouncyCastle fork:
// the GOST 34.311-95 hash, which is GOST R 34.11-94 with the S-box given. The work is BouncyCastle's
// Gost3411Digest; the S-box comes packed in 64 bytes (two 4-bit tables a byte, as IxdeVio.Gost28147
// takes it) and is spread here into BouncyCastle's 128-byte form.
namespace Org.BouncyCastle.Crypto.Digests
{
    public class GOST34311Digest : Gost3411Digest
    {
        public GOST34311Digest(byte[] sBox) : base(Unpack(sBox))
        {
        }

        /// <summary>
        /// Table k (for bits 4k..4k+3 of the word) is the low nibble of bytes 16(k/2)..16(k/2)+15
        /// when k is even, the high nibble when k is odd.
        /// </summary>
        private static byte[] Unpack(byte[] packed)
        {
            var sBox = new byte[128];
            for (int k = 0; k < 8; k++)
                for (int i = 0; i < 16; i++)
                {
                    var b = packed[(k / 2) * 16 + i];
                    sBox[k * 16 + i] = (byte)(k % 2 == 0 ? b & 0x0F : b >> 4);
                }
            return sBox;
        }
    }
}
