/*
 * Implements a 64-bit block cipher with 32-bit halves, a 256-bit hash built on that cipher, and a
 * random number generator driven by the same round function. Gost28147 keeps one shared register,
 * Sync, and a byte position, SyPos, that its block, counter, feedback and MAC modes all read and
 * advance, so a new SetSync or ClearSync is needed between unrelated operations. Gost34311 buffers
 * input into 32-byte blocks, compresses each with four encryptions plus linear mixing, and keeps a
 * running 256-bit sum for the final step. Prng4145A encrypts its state twice for every output bit.
 */
using System;
using System.Security;
using System.Security.Cryptography;



namespace IxdeVio
{
/// <summary>
/// Cipher with selectable mode; the S-box and key must be set before any encryption, since a fresh
/// instance holds all-zero tables.
/// </summary>
public class Gost28147
{
	/// <summary>
	/// 64 bytes, four rows of 16; each byte packs two 4-bit S-box entries, low nibble and high
	/// nibble.
	/// </summary>
	private byte[] Uz;
	/// <summary>
	/// Eight 32-bit round keys, read little-endian from a 32-byte key.
	/// </summary>
	private uint[] Key;
	/// <summary>
	/// Shared feedback register for M2, M3 and MAC; its contents change as data passes through.
	/// </summary>
	private byte[] Sync;
	/// <summary>
	/// Keystream block for M2, recomputed each time SyPos wraps to 0.
	/// </summary>
	private byte[] M2Sc;
	/// <summary>
	/// Byte position 0..7 inside the current 8-byte block, so streaming calls can split data at any
	/// byte.
	/// </summary>
	private int SyPos;
	/// <summary>
	/// True until M2Enc has encrypted the initial Sync once.
	/// </summary>
	private bool M2Fst;

//------------------------------------------------------------
// Initialization

	public Gost28147()
	{
		Uz = new byte[64];
		Key = new uint[8];
		Sync = new byte[8];
		M2Sc = new byte[8];
		ClearSync();
	}

	/// <summary>
	/// A null SBox or Key skips that setter, leaving the zero table from the default constructor.
	/// </summary>
	public Gost28147(byte[] SBox, byte[] Key) : this()
	{
		if (SBox != null)
			SetSBox(SBox);
		if (Key != null)
			SetKey(Key);
	}

	/// <summary>
	/// Wipes key words and the sync register when the object is finalized.
	/// </summary>
	~Gost28147()
	{
		Array.Clear(Key, 0, 8);
		ClearSync();
	}

//------------------------------------------------------------
// Internal Operation

	private void MagmaCycle(byte[] buf, int offsetb, int eThd, int Cycles)
	{
	// Runs Cycles Feistel rounds in place on the 8 bytes at offsetb; eThd is the round from which
	// key order runs 7..0 instead of 0..7.
	int j, KeyN;
	uint wB, wC;
	uint wL = (uint) (buf[offsetb]
	       | (((uint) buf[offsetb + 1]) << 8)
	       | (((uint) buf[offsetb + 2]) << 16)
	       | (((uint) buf[offsetb + 3]) << 24));
	uint wR = (uint) (buf[offsetb + 4]
	       | (((uint) buf[offsetb + 5]) << 8)
	       | (((uint) buf[offsetb + 6]) << 16)
	       | (((uint) buf[offsetb + 7]) << 24));
		// With eThd 24, rounds 0..23 use keys 0..7 three times and 24..31 use 7..0; with eThd 8,
		// rounds 8..31 run reversed, which is how M1Dec undoes M1Enc.
		for (j = 0; j < Cycles; j++)
		{
			KeyN = j & 7;
			if ((j >= eThd) && (j != 33))
				KeyN = 7 - KeyN;
			wB = wL;
			wL += Key[KeyN];
		    // Each nibble of wL selects an entry in its Uz row; odd nibbles take the high half of
		    // the byte, which already sits at bits 4..7, so no shift is needed inside the byte.
		    wC  = (uint) (Uz[wL & 15] & 15);
		    wC += (uint) (Uz[(wL >>  4) & 15] & 0xF0);
		    wC += (uint) ((Uz[((wL >>  8) & 15) + 0x10] & 15) << 8);
		    wC += (uint) ((Uz[((wL >> 12) & 15) + 0x10] & 0xF0) << 8);
		    wC += (uint) ((Uz[((wL >> 16) & 15) + 0x20] & 15) << 16);
		    wC += (uint) ((Uz[((wL >> 20) & 15) + 0x20] & 0xF0) << 16);
		    wC += (uint) ((Uz[((wL >> 24) & 15) + 0x30] & 15) << 24);
		    wC += (uint) ((Uz[((wL >> 28) & 15) + 0x30] & 0xF0) << 24);
			// Since + binds tighter than ^, this rotates the substituted word left by 11 and then
			// XORs it into the other half.
			wL = ( wC << 11 ) + ( wC >> 21 ) ^ wR;
			wR = wB;
		}
		// MAC mode passes 99, so key order never reverses; this extra swap cancels the half
		// exchange the store below performs for the other modes.
		if (eThd == 99)
		{
			wB = wL;
			wL = wR;
			wR = wB;
		}
		// The halves are written back crossed, wR first, so the last round's swap is undone.
		buf[offsetb    ] = (byte) wR;
		buf[offsetb + 1] = (byte) (wR >>  8);
		buf[offsetb + 2] = (byte) (wR >> 16);
		buf[offsetb + 3] = (byte) (wR >> 24);
		buf[offsetb + 4] = (byte) wL;
		buf[offsetb + 5] = (byte) (wL >>  8);
		buf[offsetb + 6] = (byte) (wL >> 16);
		buf[offsetb + 7] = (byte) (wL >> 24);
	}

	/// <summary>
	/// Advances the counter for M2: C1 gains a fixed constant mod 2^32, and C2 gains one mod 2^32 -
	/// 1 by adding the carry back in, e.g. C2 = 0xFFFFFFFE gives Acc = 0x101010102, then
	/// 0x101010103 truncated to 0x01010103.
	/// </summary>
	private void AddSyncC1C2()
	{
	uint C1 = (uint) (Sync[0] | (((uint) Sync[1]) << 8)
	                 | (((uint) Sync[2]) << 16) | (((uint) Sync[3]) << 24));
	uint C2 = (uint) (Sync[4] | (((uint) Sync[5]) << 8)
	                 | (((uint) Sync[6]) << 16) | (((uint) Sync[7]) << 24));
	long Acc;
		C1 += 0x01010101;
		Acc = (long) C2 + 0x01010104;
		C2 = (uint) (Acc + (Acc >> 32));
		Sync[0] = (byte) C1;
		Sync[1] = (byte) (C1 >> 8);
		Sync[2] = (byte) (C1 >> 16);
		Sync[3] = (byte) (C1 >> 24);
		Sync[4] = (byte) C2;
		Sync[5] = (byte) (C2 >> 8);
		Sync[6] = (byte) (C2 >> 16);
		Sync[7] = (byte) (C2 >> 24);
	}

//------------------------------------------------------------
// Public Methods

	/** Creates a byte-array vector from a positive hex-string
	 *  (leading zeroes included).
	 */
	public static byte[] getVector(string v)
	{
	// Reads hex from the right, filling bytes little-endian: "0102" gives {0x02, 0x01}, and
	// odd-length "123" gives {0x23, 0x01}; a non-hex character makes Convert.ToByte throw.
	byte[] res = new byte[(v.Length + 1) / 2];
	int p = 0;
		for (int i = v.Length - 1; i >= 0; i--)
		{
		        res[p >> 1] |= (byte)
                (Convert.ToByte(v.Substring(i, 1), 16) << ((p & 1) * 4));
			p++;
		}
		return res;
	}

	/// <summary>
	/// Copies exactly 64 bytes, so a shorter array throws.
	/// </summary>
	public void SetSBox(byte[] SBox)
	{
		Array.Copy(SBox, Uz, 64);
	}

	public void SetKey(byte[] Key)
	{
		for (int i = 0; i <= 7; i++)
			this.Key[i] = (uint)(Key[i*4] | (((uint)Key[i*4+1]) << 8)
			                   | (((uint)Key[i*4+2]) << 16)
			                   | (((uint)Key[i*4+3]) << 24));
	}

	/// <summary>
	/// Resets SyPos and M2Fst, so the next M2, M3 or MAC call starts at a block boundary.
	/// </summary>
	public void SetSync(byte[] Sync)
	{
		Array.Copy(Sync, this.Sync, 8);
		SyPos = 0;
		M2Fst = true;
	}

	public void ClearSync()
	{
		Array.Clear(Sync, 0, 8);
		SyPos = 0;
		M2Fst = true;
	}

	public void M1Enc(byte[] Buf, int ofs, int len)
	{
	int ptr = ofs;
		// Only whole 8-byte blocks are processed: len 13 becomes 8 and the last 5 bytes stay
		// unchanged.
		len -= len & 7;
		for (; (len != 0); len -= 8)
		{
		        MagmaCycle(Buf, ptr, 24, 32);
		        ptr += 8;
		}
	}

	public void M1Dec(byte[] Buf, int ofs, int len)
	{
	int ptr = ofs;
		len -= len & 7;
		for (; (len != 0); len -= 8)
		{
			MagmaCycle(Buf, ptr, 8, 32);
			ptr += 8;
		}
	}

	/// <summary>
	/// Counter mode: every byte is XORed with keystream, so M2Dec just calls this method with the
	/// same starting Sync.
	/// </summary>
	public void M2Enc(byte[] Buf, int ofs, int len)
	{
	int ptr = ofs;
		// The initial Sync is encrypted once before counting starts; later calls continue from the
		// stored counter.
		if (M2Fst)
		{
			MagmaCycle(Sync, 0, 24, 32);
			M2Fst = false;
		}
		for (; len > 0; len--)
		{
			// At a block start the counter is advanced and its encryption becomes the next 8
			// keystream bytes, leaving Sync itself unencrypted.
			if (SyPos == 0)
			{
				AddSyncC1C2();
				Array.Copy(Sync, M2Sc, 8);
				MagmaCycle(M2Sc, 0, 24, 32);
			}
			Buf[ptr] ^= M2Sc[SyPos];
			SyPos = (SyPos + 1) & 7;
			ptr++;
		}
	}

	public void M2Dec(byte[] Buf, int ofs, int len)
	{
		M2Enc(Buf, ofs, len);
	}

	/// <summary>
	/// Cipher feedback: at each block start Sync is encrypted in place and then refilled byte by
	/// byte with ciphertext.
	/// </summary>
	public void M3Enc(byte[] Buf, int ofs, int len)
	{
	int ptr = ofs;
		for (; len > 0; len--)
		{
			if (SyPos == 0)
				MagmaCycle(Sync, 0, 24, 32);
			Buf[ptr] ^= Sync[SyPos];
			// The just-produced ciphertext byte becomes feedback for the next block.
			Sync[SyPos] = Buf[ptr];
			SyPos = (SyPos + 1) & 7;
			ptr++;
		}
	}

	public void M3Dec(byte[] Buf, int ofs, int len)
	{
	byte Bt;
	int ptr = ofs;
		for (; len > 0; len--)
		{
			if (SyPos == 0)
				MagmaCycle(Sync, 0, 24, 32);
			// The incoming ciphertext byte is saved before XOR, because it, not the plaintext,
			// must go back into Sync.
			Bt = Buf[ptr];
			Buf[ptr] ^= Sync[SyPos];
			Sync[SyPos] = Bt;
			SyPos = (SyPos + 1) & 7;
			ptr++;
		}
	}

	/// <summary>
	/// Folds data into Sync with XOR and runs 16 rounds after each full 8 bytes; a partial block
	/// waits for more data or for GetMAC.
	/// </summary>
	public void MAC(byte[] Buf, int ofs, int len)
	{
	int ptr = ofs;
		for (; len > 0; len--)
		{
			Sync[SyPos] ^= Buf[ptr];
			SyPos = (SyPos + 1) & 7;
			if (SyPos == 0)
				MagmaCycle(Sync, 0, 99, 16);
			ptr++;
		}
	}

	public void GetMAC8(byte[] Buf, int ofs)
	{
		// A pending partial block is closed as if padded with zero bytes, since missing bytes were
		// never XORed in.
		if (SyPos != 0)
			MagmaCycle(Sync, 0, 99, 16);
		Array.Copy(Sync, 0, Buf, ofs, 8);
		ClearSync();
	}

	public void GetMAC4(byte[] Buf, int ofs)
	{
		if (SyPos != 0)
			MagmaCycle(Sync, 0, 99, 16);
		// GetMAC4 returns the first 4 bytes of the same 8-byte value, then resets Sync to zero for
		// the next message.
		Array.Copy(Sync, 0, Buf, ofs, 4);
		ClearSync();
	}

	/// <summary>
	/// Computes the MAC of the data fed so far, which also clears Sync, and compares it with the 8
	/// bytes at Buf[ofs].
	/// </summary>
	public bool CheckMAC8(byte[] Buf, int ofs)
	{
	byte[] MACGen = new byte[8];
	byte Cmp;
		GetMAC8(MACGen);
		Cmp = 0;
		// Differences are ORed over all 8 bytes, with no early exit.
		for (int i = 0; i < 8; i++)
			Cmp |= (byte) (MACGen[i] ^ Buf[ofs+i]);
		return Cmp == 0;
	}

	public bool CheckMAC4(byte[] Buf, int ofs)
	{
	byte[] MACGen = new byte[4];
		GetMAC4(MACGen);
		return 0 ==
			((MACGen[0] ^ Buf[ofs]) | (MACGen[1] ^ Buf[ofs+1])
			| (MACGen[2] ^ Buf[ofs+2]) | (MACGen[3] ^ Buf[ofs+3]));
	}

//------------------------------------------------------------
// Overloads

	public void M1Enc(byte[] Buf, int len)
		{ M1Enc(Buf, 0, len); }
	public void M1Dec(byte[] Buf, int len)
		{ M1Dec(Buf, 0, len); }
	public void M2Enc(byte[] Buf, int len)
		{ M2Enc(Buf, 0, len); }
	public void M2Dec(byte[] Buf, int len)
		{ M2Dec(Buf, 0, len); }
	public void M3Enc(byte[] Buf, int len)
		{ M3Enc(Buf, 0, len); }
	public void M3Dec(byte[] Buf, int len)
		{ M3Dec(Buf, 0, len); }
	public void MAC(byte[] Buf, int len)
		{ MAC(Buf, 0, len); }
	public void GetMAC8(byte[] Buf)
		{ GetMAC8(Buf, 0); }
	public void GetMAC4(byte[] Buf)
		{ GetMAC4(Buf, 0); }
	public bool CheckMAC8(byte[] Buf)
		{ return CheckMAC8(Buf, 0); }
	public bool CheckMAC4(byte[] Buf)
		{ return CheckMAC4(Buf, 0); }
}
}

namespace IxdeVio
{
/// <summary>
/// Hash over 32-byte blocks; an instance can be reused after HashEnd, which restores the start
/// vector.
/// </summary>
public class Gost34311
{
	private byte[] Uz;

	/// <summary>
	/// Start vector; HsH is reset to it by Clear.
	/// </summary>
	private byte[] H0;
	/// <summary>
	/// HsH is the running hash value, HsE the 256-bit sum of all blocks, and HsM the block being
	/// filled.
	/// </summary>
	private byte[] HsH;
	private byte[] HsE;
	private byte[] HsM;
	/// <summary>
	/// Total bytes fed in; MPos is the fill position in HsM, always ByteLen mod 32.
	/// </summary>
	private long ByteLen;
	private int MPos;

	/// <summary>
	/// Per-encryption key built from U xor V, with S0/S1 as the 64-bit block under encryption.
	/// </summary>
	private uint[] Key;
	// Encryption register
	private uint S0;
	private uint S1;
	// Data register
	private ushort[] S;

	public Gost34311(byte[] SBox, byte[] StartVec)
	{
		Uz = new byte[64];
		H0 = new byte[32];
		HsH = new byte[32];
		HsE = new byte[32];
		HsM = new byte[32];
		Key = new uint[8];
		S = new ushort[16];
		// With no S-box given, a fixed 64-byte table is parsed from hex.
		if (SBox == null)
			SBox = Gost28147.getVector(
				"CC82B866E73E2A9049A57F5301D4FB1DE2FBC390" +
				"5E896A34D81D2F7501A7BC463B5920B6C76C4FEE" +
				"F294830A1DA1D87593557F071C813B26AEF0D86D" +
				"C249BAE4");
		Array.Copy(SBox, Uz, 64);
		if (StartVec == null)
			ClearVec(H0);
		else
			Array.Copy(StartVec, H0, 32);
		Clear();
	}

	public Gost34311() : this(null, null)
	{ }

//------------------------------------------------------------
// Static Utilities

	public static byte[] getVector(string v)
	{
		return Gost28147.getVector(v);
	}

//------------------------------------------------------------
// State Control

	public void Clear()
	{
		// Restores the start state; HsM needs no clearing because MPos 0 means nothing is
		// buffered.
		Array.Copy(H0, HsH, 32);
		ClearVec(HsE);
		ByteLen = 0;
		MPos = 0;
	}

	/// <summary>
	/// Builds a copy with the same tables, then copies all running state so both copies can
	/// continue separately.
	/// </summary>
	public object Clone()
	{
	Gost34311 r = new Gost34311(Uz, H0);
		Array.Copy(HsH, r.HsH, 32);
		Array.Copy(HsE, r.HsE, 32);
		Array.Copy(HsM, r.HsM, 32);
		r.ByteLen = ByteLen;
		r.MPos = MPos;
		return r;
	}

	/// <summary>
	/// Returns ByteLen and copies of the three vectors; setState rebuilds MPos from ByteLen.
	/// </summary>
	public object[] getState()
	{
	object[] state = new object[4];
		state[0] = ByteLen;
		state[1] =  HsH.Clone();
		state[2] =  HsE.Clone();
		state[3] =  HsM.Clone();
		return state;
	}

	public void setState(object[] state)
	{
		ByteLen = (long) state[0];
		MPos = (int) ByteLen & 31;
		Array.Copy((byte[]) state[1], HsH, 32);
		Array.Copy((byte[]) state[2], HsE, 32);
		Array.Copy((byte[]) state[3], HsM, 32);
	}

//------------------------------------------------------------
// Internal Methods

	private void ClearVec(byte[] v)
	{
		Array.Clear(v, 0, 32);
	}

	private void XorS(byte[] b)
	{
		for (int i = 0; i < 16; i++)
			S[i] ^= (ushort) (b[i << 1] | ((uint) b[(i << 1) + 1]) << 8);
	}

	/// <summary>
	/// Adds HsM into HsE as 32-byte little-endian numbers mod 2^256: HsE[0] = 0xFF plus HsM[0] =
	/// 0x02 gives 0x01 with carry 1 into byte 1.
	/// </summary>
	private void AddChecksum()
	{
	int i, Acc = 0;
		for (i = 0; i < 32; i++)
		{
			Acc = HsE[i] + HsM[i] + (Acc >> 8);
			HsE[i] = (byte) Acc;
		}
	}

	private uint AsIntLSB(byte[] b, int ofs)
	{
		return (uint)
			(b[ofs + 0] | (((uint) b[ofs + 1]) << 8)
			 | (((uint) b[ofs + 2]) << 16) | (((uint) b[ofs + 3]) << 24));
	}

	/// <summary>
	/// Shifts the vector down by 8 bytes and fills the top 8 with the XOR of the old first and
	/// second 8-byte words.
	/// </summary>
	private void TransformA(byte[] b)
	{
	byte t0, t1, t2, t3, t4, t5, t6, t7;
		t0 = b[0]; t1 = b[1]; t2 = b[2]; t3 = b[3];
		t4 = b[4]; t5 = b[5]; t6 = b[6]; t7 = b[7];
		Array.Copy(b, 8, b, 0, 24);
		b[24] = (byte) (t0 ^ b[ 0]);
		b[25] = (byte) (t1 ^ b[ 1]);
		b[26] = (byte) (t2 ^ b[ 2]);
		b[27] = (byte) (t3 ^ b[ 3]);
		b[28] = (byte) (t4 ^ b[ 4]);
		b[29] = (byte) (t5 ^ b[ 5]);
		b[30] = (byte) (t6 ^ b[ 6]);
		b[31] = (byte) (t7 ^ b[ 7]);
	}

	/// <summary>
	/// One step of the linear shift on S: words move down by one and word 15 becomes the XOR of old
	/// words 0, 1, 2, 3, 12 and 15.
	/// </summary>
	private void TransformF01()
	{
	int x = S[0] ^ S[1] ^ S[2] ^ S[3] ^ S[12] ^ S[15];
		Array.Copy(S, 1, S, 0, 15);
		S[15] = (ushort) x;
	}

	/// <summary>
	/// Each new word is an XOR of old words held in t; later lines reuse new S values, so S[5] must
	/// precede S[7], S[7] precede S[6], and so on.
	/// </summary>
	private void TransformF12()
	{
	ushort[] t = new ushort[16];
		Array.Copy(S, 0, t, 0, 16);
		S[ 0] = t[12]; S[ 1] = t[13]; S[ 2] = t[14]; S[ 3] = t[15];
		S[ 5] = (ushort) (t[ 0] ^ t[ 4] ^ t[12] ^ t[13] ^ t[15]);
		S[ 7] = (ushort) (S[5] ^ t[ 2] ^ t[ 6] ^ t[14] ^ t[15]);
		S[ 6] = (ushort) (S[7] ^ t[ 3] ^ t[ 4] ^ t[ 5] ^ t[ 6] ^ t[15]);
		S[ 4] = (ushort) (S[6] ^ t[ 1] ^ t[ 5] ^ t[13] ^ t[14]);
		S[ 8] = (ushort) (S[6] ^ t[ 0] ^ t[ 1] ^ t[ 2] ^ t[ 7] ^ t[12]);
		S[ 9] = (ushort) (S[7] ^ t[ 1] ^ t[ 2] ^ t[ 3] ^ t[ 8] ^ t[13]);
		S[10] = (ushort) (S[8] ^ t[ 2] ^ t[ 3] ^ t[ 4] ^ t[ 9] ^ t[14]);
		S[11] = (ushort) (S[9] ^ t[ 3] ^ t[ 4] ^ t[ 5] ^ t[10] ^ t[15]);
		S[12] = (ushort) (t[ 0] ^ t[ 3] ^ t[ 6] ^ t[ 7] ^ t[ 9]
				^ t[11] ^ t[12] ^ t[13]);
		S[13] = (ushort) (S[9] ^ t[ 0] ^ t[ 3] ^ t[ 6] ^ t[ 7] ^ t[10] ^ t[13]);
		S[14] = (ushort) (S[6] ^ t[ 0] ^ t[ 3] ^ t[ 8] ^ t[ 9] ^ t[11] ^ t[12]);
		S[15] = (ushort) (S[7] ^ t[ 1] ^ t[ 4] ^ t[ 9] ^ t[10] ^ t[12] ^ t[13]);
	}

	/// <summary>
	/// Same pattern as TransformF12 with a different XOR table; the order of assignments again
	/// matters because results feed later lines.
	/// </summary>
	private void TransformF61()
	{
	ushort[] t = new ushort[16];
		Array.Copy(S, 0, t, 0, 16);
		S[ 0] = (ushort) (t[ 1] ^ t[ 3] ^ t[ 7] ^ t[10] ^ t[11] ^ t[13] ^ t[14]
				^ t[15]);
		S[14] = (ushort) (S[0] ^ t[0] ^ t[6] ^ t[8] ^ t[15]);
		S[ 1] = (ushort) (S[14] ^ t[4] ^ t[6] ^ t[7] ^ t[10] ^ t[13]);
		S[ 5] = (ushort) (S[1] ^ t[1] ^ t[2] ^ t[7] ^ t[11] ^ t[13]);
		S[ 6] = (ushort) (S[1] ^ t[0] ^ t[5] ^ t[9] ^ t[11] ^ t[15]);
		S[ 2] = (ushort) (S[6] ^ t[2] ^ t[3] ^ t[8] ^ t[12] ^ t[14]);
		S[15] = (ushort) (S[2] ^ t[5] ^ t[7] ^ t[8] ^ t[11] ^ t[14]);
		S[13] = (ushort) (S[0] ^ t[3] ^ t[5] ^ t[6] ^ t[9] ^ t[12]);
		S[ 3] = (ushort) (S[13] ^ t[0] ^ t[7] ^ t[9] ^ t[11] ^ t[14]);
		S[ 4] = (ushort) (S[0] ^ t[0] ^ t[1] ^ t[6] ^ t[10] ^ t[12]);
		S[ 7] = (ushort) (S[3] ^ t[3] ^ t[4] ^ t[9] ^ t[13] ^ t[15]);
		S[ 8] = (ushort) (S[13] ^ t[2] ^ t[4] ^ t[9] ^ t[12] ^ t[14] ^ t[15]);
		S[ 9] = (ushort) (S[4] ^ t[0] ^ t[2] ^ t[5] ^ t[8] ^ t[13] ^ t[15]);
		S[10] = (ushort) (S[4] ^ t[0] ^ t[4] ^ t[8] ^ t[9] ^ t[11] ^ t[14]);
		S[11] = (ushort) (S[5] ^ t[1] ^ t[5] ^ t[9] ^ t[10] ^ t[12] ^ t[15]);
		S[12] = (ushort) (S[7] ^ t[1] ^ t[3] ^ t[8] ^ t[11] ^ t[13] ^ t[14]);
	}

	/// <summary>
	/// Encrypts S0/S1 with 32 rounds in the M1Enc key order; the closing swap gives the same word
	/// layout as MagmaCycle's output.
	/// </summary>
	private void EncSS()
	{
	int KeyN;
	uint wB;
		for (int i = 0; i < 32; i++)
		{
			KeyN = i & 7;
			if (i >= 24)
				KeyN = 7 - KeyN;
			wB = S0;
			S0 += Key[KeyN];
		    uint wC  = (uint) (Uz[S0 & 15] & 15);
		    wC += (uint) (Uz[(S0 >>  4) & 15] & 0xF0);
		    wC += (uint) ((Uz[((S0 >>  8) & 15) + 0x10] & 15) << 8);
		    wC += (uint) ((Uz[((S0 >> 12) & 15) + 0x10] & 0xF0) << 8);
		    wC += (uint) ((Uz[((S0 >> 16) & 15) + 0x20] & 15) << 16);
		    wC += (uint) ((Uz[((S0 >> 20) & 15) + 0x20] & 0xF0) << 16);
		    wC += (uint) ((Uz[((S0 >> 24) & 15) + 0x30] & 15) << 24);
		    wC += (uint) ((Uz[((S0 >> 28) & 15) + 0x30] & 0xF0) << 24);
			S0 = ( wC << 11 ) + ( wC >> 21 ) ^ S1;
			S1 = wB;
		}
		wB = S1;
		S1 = S0;
		S0 = wB;
	}

	/// <summary>
	/// Key word i takes bytes i, 8+i, 16+i and 24+i of U xor V; then 8-byte word si of HsH is
	/// encrypted into S words 4si..4si+3, e.g. si 2 reads HsH bytes 16..23 into S[8..11].
	/// </summary>
	private void XorUVtPEncS(byte[] U, byte[] V, int si)
	{
		for (int i = 0; i < 8; i++)
			Key[i] = (uint) (U[i] ^ V[i]
			              | ((uint) (U[8+i] ^ V[8+i])) << 8
			              | ((uint) (U[16+i] ^ V[16+i])) << 16
			              | ((uint) (U[24+i] ^ V[24+i])) << 24);
		S0 = AsIntLSB(HsH, si << 3);
		S1 = AsIntLSB(HsH, (si << 3) + 4);
		EncSS();
		S[(si << 2)    ] = (ushort) S0;
		S[(si << 2) + 1] = (ushort) (S0 >> 16);
		S[(si << 2) + 2] = (ushort) S1;
		S[(si << 2) + 3] = (ushort) (S1 >> 16);
	}

	/// <summary>
	/// Compresses one 32-byte block M into HsH, using the old HsH both as keys and as data.
	/// </summary>
	private void HashStep(byte[] M)
	{
	byte[] U = new byte[32];
	byte[] V = new byte[32];
		Array.Copy(HsH, U, 32);
		Array.Copy(M, V, 32);
		XorUVtPEncS(U, V, 0);
		for (int i = 1; i < 4; i++)
		{
			// Between encryptions U moves by one TransformA and V by two.
			TransformA(U);
			TransformA(V);
			TransformA(V);
			if (i == 2)
			{
			// At i 2, each bit of the mask picks one byte of U: a 0 bit flips the byte with 0xFF,
			// a 1 bit leaves it.
			uint Msk = 0x4E69AA55;
				for (int j = 0; j < 32; j++)
				{
					U[j] ^= (byte) ((Msk & 1) - 1);
					Msk >>= 1;
				}
			}
			XorUVtPEncS(U, V, i);
		}
		// The four encrypted words are mixed with M, then with the old HsH, and the result becomes
		// the new HsH.
		TransformF12();
		XorS(M);
		TransformF01();
		XorS(HsH);
		TransformF61();
		for (int i = 0; i < 16; i++)
		{
			HsH[i << 1    ] = (byte) S[i];
			HsH[(i << 1) + 1] = (byte) (S[i] >> 8);
		}
	}

//------------------------------------------------------------
// Interface

	public void Hash(byte[] Buf, int ofs, int len)
	{
	int ptr = ofs;
		// ByteLen counts every byte at once; blocks are compressed only as each one fills, so data
		// may be fed in any chunk sizes.
		ByteLen += len;
		while (len > 0)
		{
			HsM[MPos] = Buf[ptr];
			ptr++;
			len--;
			MPos = (MPos + 1) & 31;
			if (MPos == 0)
			{
				// The checksum must take the block before HashStep, since both read HsM.
				AddChecksum();
				HashStep(HsM);
			}
		}
	}

	public void Hash(byte[] Buf, int len)
		{ Hash(Buf, 0, len); }

	public byte[] HashEnd()
	{
		// A partial block is zero-padded and processed; an empty message or a multiple of 32 bytes
		// skips this step.
		if (MPos > 0)
		{
		int i;
			for (i = MPos; i < 32; i++)
				HsM[i] = 0;
			AddChecksum();
			HashStep(HsM);
		}
		// The length block holds the bit count little-endian in 8 bytes: 5 bytes gives HsM[0] =
		// 40, the rest zero.
		ByteLen <<= 3;
		ClearVec(HsM);
		for (int i = 0; i < 8; i++)
			HsM[i] = (byte) (ByteLen >> (i << 3));
		HashStep(HsM);
		// The checksum is compressed last; Clear then makes the instance ready for a new message.
		HashStep(HsE);
	byte[] r = new byte[32];
		Array.Copy(HsH, r, 32);
		Clear();
		return r;
	}
}
}

namespace IxdeVio
{
/// <summary>
/// Generator whose every bit costs two encryptions of the S0/S1 state under a fixed key, with D0/D1
/// mixed in before each one.
/// </summary>
public class Prng4145A : RandomNumberGenerator
{
	private byte[] Uz;
	private uint[] Key;
	private uint S0;
	private uint S1;
	private uint D0;
	private uint D1;

	public Prng4145A() : base()
	{
		Uz = new byte[64];
		Key = new uint[8];
		byte[] Key_B = new byte[32];
		byte[] S8_B = new byte[8];
		byte[] D8_B = new byte[8];
		// Key and initial state come from the system cryptographic generator; D is taken from the
		// low 4 bytes of the tick count with the upper 4 zero.
		RandomNumberGenerator _SeedR = new RNGCryptoServiceProvider();
		_SeedR.GetBytes(Key_B); _SeedR.GetBytes(S8_B);
		int Time = Environment.TickCount;
		for (int i = 0; i < 4; i++)
			D8_B[i] = (byte) (Time >> (i << 3));
		SetSBoxKey(getVector("400D9F7957C1ACF28ABED466E53B28134A6334ABE5D116" +
		                     "CCBD00F257799E882F7D11E942A7C3502C04FABB6E98D5" +
		                     "863FD2A8E057FC13312FB5746B9E46CD098A"), Key_B);
		Reinit(S8_B, D8_B);
	}

	/// <summary>
	/// Runs the default constructor first, so key and S0/S1 stay those drawn at random; only D0/D1
	/// are replaced from the seed's 4 bytes.
	/// </summary>
	public Prng4145A(int Seed) : this()
	{
	byte[] NewS8 = new byte[8];
		for (int i = 0; i < 4; i++)
			NewS8[i] = (byte) (Seed >> (i << 3));
		Reinit(null, NewS8);
	}

	public Prng4145A(byte[] SBox, byte[] Key, byte[] S8, byte[] D8) : base()
	{
		Uz = new byte[64];
		this.Key = new uint[8];
		SetSBoxKey(SBox, Key);
		Reinit(S8, D8);
	}

	~Prng4145A()
	{
		Array.Clear(Key, 0, 8);
		S0 = 0; S1 = 0; D0 = 0; D1 = 0;
	}

//------------------------------------------------------------
// State Control

	public void SetSBoxKey(byte[] SBox, byte[] Key)
	{
		Array.Copy(SBox, Uz, 64);
		for (int i = 0; i <= 7; i++)
			this.Key[i] = (uint)(Key[i*4] | (((uint)Key[i*4+1]) << 8)
			                   | (((uint)Key[i*4+2]) << 16)
			                   | (((uint)Key[i*4+3]) << 24));
	}

	/// <summary>
	/// Either argument may be null to keep that part; D8 is encrypted to give D0/D1.
	/// </summary>
	public void Reinit(byte[] S8, byte[] D8)
	{
		if (S8 != null)
		{
			S0 = AsIntLSB(S8, 0); S1 = AsIntLSB(S8, 4);
		}
		if (D8 != null)
		{
		// EncSS works in place on S0/S1, so the current state is saved and put back after D is
		// derived.
		uint sT0 = S0, sT1 = S1;
			S0 = AsIntLSB(D8, 0); S1 = AsIntLSB(D8, 4);
			EncSS();
			D0 = S0; D1 = S1;
			S0 = sT0; S1 = sT1;
		}
	}

	public static byte[] getVector(string v)
	{
		return Gost28147.getVector(v);
	}

//------------------------------------------------------------
// Internal Methods

	private uint AsIntLSB(byte[] b, int ofs)
	{
		return (uint) (b[ofs    ] | (((uint) b[ofs + 1]) << 8)
		             | (((uint) b[ofs + 2]) << 16) | (((uint) b[ofs + 3]) << 24));
	}

	private void EncSS()
	{
	int KeyN;
	uint wB;
		for (int i = 0; i < 32; i++)
		{
			KeyN = i & 7;
			if (i >= 24)
				KeyN = 7 - KeyN;
			wB = S0;
			S0 += Key[KeyN];
		    uint wC  = (uint) (Uz[S0 & 15] & 15);
		    wC += (uint) (Uz[(S0 >>  4) & 15] & 0xF0);
		    wC += (uint) ((Uz[((S0 >>  8) & 15) + 0x10] & 15) << 8);
		    wC += (uint) ((Uz[((S0 >> 12) & 15) + 0x10] & 0xF0) << 8);
		    wC += (uint) ((Uz[((S0 >> 16) & 15) + 0x20] & 15) << 16);
		    wC += (uint) ((Uz[((S0 >> 20) & 15) + 0x20] & 0xF0) << 16);
		    wC += (uint) ((Uz[((S0 >> 24) & 15) + 0x30] & 15) << 24);
		    wC += (uint) ((Uz[((S0 >> 28) & 15) + 0x30] & 0xF0) << 24);
			S0 = ( wC << 11 ) + ( wC >> 21 ) ^ S1;
			S1 = wB;
		}
		wB = S1;
		S1 = S0;
		S0 = wB;
	}

	/// <summary>
	/// Bit i of the result is the low bit of S0 after the first encryption; bits above 32 would
	/// shift beyond the uint.
	/// </summary>
	protected uint nextbits(int bits)
	{
	uint res = 0;
		for (int i = 0; i < bits; i++)
		{
			S0 ^= D0; S1 ^= D1;
			EncSS();
			res |= (S0 & 1) << i;
			S0 ^= D0; S1 ^= D1;
			EncSS();
		}
		return res;
	}

//------------------------------------------------------------
// Interface

	public override void GetBytes(byte[] bytes)
	{
		for (int i = 0; i < bytes.Length; i++)
			bytes[i] = (byte) nextbits(8);
	}

	/// <summary>
	/// Each byte is redrawn until it is nonzero, so the number of calls to nextbits varies.
	/// </summary>
	public override void GetNonZeroBytes(byte[] bytes)
	{
		for (int i = 0; i < bytes.Length; i++)
		{
			bytes[i] = 0;
			while (bytes[i] == 0)
				bytes[i] = (byte) nextbits(8);
		}
	}
}
}
