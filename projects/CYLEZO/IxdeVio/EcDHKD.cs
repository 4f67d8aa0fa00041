/*
 * Derives a pair of symmetric keys with elliptic-curve Diffie-Hellman, using Ecc4145 for curve
 * arithmetic and Gost34311 for hashing. Each constructor builds a hasher and a curve object, then
 * sets the base field, curve and base point in that order, throwing ArgumentException at the first
 * step Ecc rejects. The sender passes the receiver's public point to DeriveKeySend and gets two
 * keys plus an ephemeral point R to transmit. The receiver passes R and its private scalar to
 * DeriveKeyReceive to rebuild the same two keys from the shared point's x coordinate.
 */
using System.Security.Cryptography; 
namespace IxdeVio {

	#region EcDHKD
	public class EcDHKD
	{
		private Ecc4145 Ecc;
		private Gost34311 Hasher;

		///////////////////////////////////////////////////////////////////////////
		// 
		// parameterized constructor.
		//
		///////////////////////////////////////////////////////////////////////////

		public EcDHKD (int fm, int fk, int fj, int fl, int CurveA, uint[] CurveB, BigInt CurveN, EcPoint CurveBasePoint, byte[] HashSBox, byte[] HashStartVec, RandomNumberGenerator Rng) 
		{ 
			// With no generator supplied, Prng4145A is used to produce the private scalars.
			if ( Rng == null ) Rng = new Prng4145A();
			Hasher = new Gost34311 (HashSBox, HashStartVec);
			Ecc = new Ecc4145 (Rng);
			if ( ! Ecc.SetBaseField (fm, fk, fj, fl) ) throw new System.ArgumentException ("Invalid Base Field"); 
			if ( ! Ecc.SetCurve (CurveA, CurveB, CurveN) ) throw new System.ArgumentException ("Invalid Curve"); 
			if ( ! Ecc.SetBasePoint (CurveBasePoint) ) throw new System.ArgumentException ("Invalid Base Point"); 
		}

		public EcDHKD (int m, bool onb, EcPoint CurveBasePoint, byte[] HashSBox, byte[] HashStartVec, RandomNumberGenerator Rng) 
		{ 
			if ( Rng == null ) Rng = new Prng4145A();
			Hasher = new Gost34311 (HashSBox, HashStartVec);
			Ecc = new Ecc4145 (Rng);
			if ( ! Ecc.SetStdCurve (m, onb) ) throw new System.ArgumentException ("Invalid Base Field"); 
			if ( ! Ecc.SetBasePoint (CurveBasePoint) ) throw new System.ArgumentException ("Invalid Base Point"); 
		}

		/// <summary>
		/// Copies the field, curve and base point of an existing Ecc4145 into a new instance with
		/// its own Prng4145A, so the two objects share no generator state.
		/// </summary>
		public EcDHKD (Ecc4145 aEcc, byte[] HashSBox )
        {
            Hasher = new Gost34311(HashSBox, null);
            Ecc = new Ecc4145(new Prng4145A());
            int[] baseField = aEcc.GetBaseField();
            if (!Ecc.SetBaseField(baseField[0], baseField[1], baseField[2], baseField[3])) throw new System.ArgumentException("Invalid Base Field"); 
			object[] curve = aEcc.GetCurve();
			if (! Ecc.SetCurve( (int)curve[0], (uint[]) curve[1], (BigInt) curve[2 ]  ))
                 throw new System.ArgumentException("Invalid Curve"); 
			if (! Ecc.SetBasePoint( aEcc.GetBasePoint() ) ) throw new System.ArgumentException ("Invalid Base Point"); 
        }

		/// <summary>
		/// Passes null hash tables and a null generator to the full constructor, which then uses
		/// Prng4145A.
		/// </summary>
		public EcDHKD (int m, bool onb,
				EcPoint CurveBasePoint) : this (m, onb, CurveBasePoint, null, null, null) {}

		///////////////////////////////////////////////////////////////////////////
		// 
		// utility functions.
		//
		///////////////////////////////////////////////////////////////////////////

		public static uint[] getElement (string aEl)
		{
			return BaseField.getElement (aEl);
		}

		public static uint[] getElementLSB (byte[] b)
		{
			return BaseField.getElementLSB (b);
		}

		public static uint[] getElementMSB (byte[] b)
		{
			return BaseField.getElement (b, b.Length);
		}

		public uint[] fromByteArrayEl (byte[] b)
		{
			return BaseField.getElement (b, b.Length);
		}

		public bool VerifyParams (int flags)
		{
			return Ecc.VerifyParams (flags);
		}

		public uint[] ShrinkPoint (EcPoint P)
		{
			return Ecc.ShrinkPoint (P);
		}

		public EcPoint ExpandPoint (uint[] sk)
		{
			return Ecc.ExpandPoint (sk);
		}

		private byte[] MakeKey (uint[] El, byte pad)
		{
			// For example, a BaseSize of 21 gives 22, which rounds up to 32. The +1 keeps the pad
			// byte at index kl-1 beyond the first BaseSize bytes.
			int kl = Ecc.BaseSize + 1;		// key length
			kl = (kl + 31) & ~31;				// make multiple of blocklength
			byte[] kb = BaseField.toByteArrayLSB (El, kl);
			// A pad of 0 or 1 makes K1 and K2 different hashes of the same x coordinate.
			kb [kl-1] = pad;
			Hasher.Hash (kb, kl);
			return Hasher.HashEnd ();
		}

		///////////////////////////////////////////////////////////////////////////
		// 
		// EcDHKE functions.
		//
		///////////////////////////////////////////////////////////////////////////

		// Sender
		// S = (K1, K2, R)
		public object[] DeriveKeySend (EcPoint Q)
		{
			byte[] K1, K2;					
			// A fresh ephemeral scalar is drawn on each call. R = d·base point is sent in the
			// clear, and d·Q is the shared point.
			BigInt d = Ecc.GeneratePrivateKey ();
			EcPoint R = Ecc.ScalarMul (d, Ecc.EcP);
			EcPoint PZ = Ecc.ScalarMul (d, Q);
			K1 = MakeKey (PZ.x, (byte)0);
			K2 = MakeKey (PZ.x, (byte)1);
			return new object[] { K1, K2, R } ;
		}

		// Receiver
		// DeriveKeyReceive
		public object[] DeriveKeyReceive (EcPoint R, BigInt d)
		{
			// Returns null when R fails the public-key check, so callers must test for null before
			// indexing.
			if ( ! Ecc.VerifyPublicKey (R) ) {return null;}
			byte[] K1, K2;					
			EcPoint PZ = Ecc.ScalarMul (d, R);
			K1 = MakeKey (PZ.x, (byte)0);
			K2 = MakeKey (PZ.x, (byte)1);
			// Wipes the first 16 words of each coordinate of the shared point once both keys are
			// derived.
			System.Array.Clear (PZ.x, 0, 16);
			System.Array.Clear (PZ.y, 0, 16);
			return new object[] { K1, K2 };
		}


	}
	#endregion
}
