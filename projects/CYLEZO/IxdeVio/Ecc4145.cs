using System;
using System.Linq;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.UA;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Utilities;
using ECPoint = Org.BouncyCastle.Math.EC.ECPoint;

// DSTU 4145-2002 curve arithmetic over GF(2^m) in polynomial basis, done by BouncyCastle.

namespace IxdeVio
{
public class BigInt
{
	internal readonly BigInteger Value;

	public BigInt(string v, int radix) : this(new BigInteger(v, radix)) {}

	internal BigInt(BigInteger v)
	{
		Value = v;
	}
}

/// <summary>
/// A field element is 16 words (room for m up to 512), least significant word first.
/// </summary>
public static class BaseField
{
	private const int Words = 16;

	/// <summary>Hex digits, most significant first.</summary>
	public static uint[] getElement(string aEl)
	{
		return FromBigInteger(new BigInteger(aEl, 16));
	}

	/// <summary>Bytes, least significant first.</summary>
	public static uint[] getElementLSB(byte[] b)
	{
		return FromBigInteger(new BigInteger(1, Arrays.Reverse(b)));
	}

	/// <summary>The first len bytes of b, most significant first.</summary>
	public static uint[] getElement(byte[] b, int len)
	{
		return FromBigInteger(new BigInteger(1, b, 0, len));
	}

	/// <summary>len bytes, least significant first; higher bytes of El are cut off.</summary>
	public static byte[] toByteArrayLSB(uint[] El, int len)
	{
		byte[] b = new byte[len];
		for (int i = 0; i < len && i < El.Length * 4; i++)
			b[i] = (byte) (El[i >> 2] >> ((i & 3) << 3));
		return b;
	}

	internal static uint[] FromBigInteger(BigInteger v)
	{
		if (v.SignValue < 0 || v.BitLength > Words * 32)
			throw new ArgumentException("Not a field element");
		uint[] El = new uint[Words];
		byte[] b = v.ToByteArrayUnsigned();
		for (int i = 0; i < b.Length; i++)
			El[i >> 2] |= (uint) b[b.Length - 1 - i] << ((i & 3) << 3);
		return El;
	}

	internal static BigInteger ToBigInteger(uint[] El)
	{
		return new BigInteger(1, Arrays.Reverse(toByteArrayLSB(El, El.Length * 4)));
	}
}

/// <summary>
/// An affine point; the point at infinity has both coordinates zero.
/// </summary>
public class EcPoint
{
	public uint[] x;
	public uint[] y;

	public EcPoint(uint[] x, uint[] y)
	{
		this.x = x;
		this.y = y;
	}
}

public class Ecc4145
{
	private readonly RandomNumberGenerator Rng;
	private int[] Field;
	private F2mCurve Curve;
	private ECPoint P;

	public Ecc4145(RandomNumberGenerator Rng)
	{
		this.Rng = Rng;
	}

//------------------------------------------------------------
// Parameters

	/// <summary>
	/// f(t) = t^m + t^l + t^j + t^k + 1 with k &lt; j &lt; l (DSTU 4145's BinaryField), or the
	/// trinomial t^m + t^k + 1 with j = l = 0. Clears the curve and the base point.
	/// </summary>
	public bool SetBaseField(int m, int k, int j, int l)
	{
		bool tri = j == 0 && l == 0;
		if (m > 512 || k <= 0 || (tri ? k >= m : !(k < j && j < l && l < m)))
			return false;
		Field = new int[] { m, k, j, l };
		Curve = null;
		P = null;
		return true;
	}

	/// <summary>
	/// y^2 + xy = x^3 + Ax^2 + B with A 0 or 1 and B not 0; N is the base point's order. Clears the
	/// base point.
	/// </summary>
	public bool SetCurve(int A, uint[] B, BigInt N)
	{
		BigInteger b = BaseField.ToBigInteger(B);
		if (Field == null || (A != 0 && A != 1) || b.SignValue == 0 || b.BitLength > Field[0]
		    || N.Value.SignValue <= 0)
			return false;
		// No cofactor: BouncyCastle then checks a point's order as N·P = O.
		Curve = new F2mCurve(Field[0], Field[1], Field[2], Field[3], BigInteger.ValueOf(A), b, N.Value, null);
		P = null;
		return true;
	}

	/// <summary>
	/// The base point must lie on the curve and have the order N.
	/// </summary>
	public bool SetBasePoint(EcPoint BasePoint)
	{
		ECPoint q = Validate(BasePoint);
		if (q == null)
			return false;
		P = q;
		return true;
	}

	/// <summary>
	/// The standard curve of degree m: A, B and N from StdCurves (its entries are the curve's A, B
	/// and N, as BouncyCastle's Dstu4145NamedCurves has them), the field polynomial and the base
	/// point from Dstu4145NamedCurves. False for an m it lacks (509) and for an optimal normal
	/// basis, where StdCurves gives another B: BouncyCastle computes in polynomial basis only.
	/// </summary>
	public bool SetStdCurve(int m, bool onb)
	{
		object[] std = StdCurves.GetStandardCurve(m, onb);
		ECDomainParameters named = null;
		foreach (DerObjectIdentifier oid in Dstu4145NamedCurves.GetOids())
		{
			ECDomainParameters d = Dstu4145NamedCurves.GetByOid(oid);
			if (d.Curve.FieldSize == m)
				named = d;
		}
		if (std == null || named == null
		    || (onb && !Arrays.AreEqual((uint[]) std[1], (uint[]) StdCurves.GetStandardCurve(m, false)[1])))
			return false;
		F2mCurve c = (F2mCurve) named.Curve;
		return SetBaseField(m, c.K1, c.K2, c.K3) && SetCurve((int) std[0], (uint[]) std[1], (BigInt) std[2])
		    && SetBasePoint(FromPoint(named.G));
	}

	/// <summary>{m, k, j, l}</summary>
	public int[] GetBaseField()
	{
		return (int[]) Field.Clone();
	}

	/// <summary>{A, B, N}</summary>
	public object[] GetCurve()
	{
		return new object[] { Curve.A.ToBigInteger().IntValue, BaseField.FromBigInteger(Curve.B.ToBigInteger()),
		                      new BigInt(Curve.Order) };
	}

	public EcPoint GetBasePoint()
	{
		return FromPoint(P);
	}

	public EcPoint EcP
	{
		get { return GetBasePoint(); }
	}

	/// <summary>Bytes of a field element.</summary>
	public int BaseSize
	{
		get { return (Field[0] + 7) / 8; }
	}

	/// <summary>
	/// DSTU 4145's checks of the parameters the setters leave open: the field polynomial is
	/// irreducible (m prime and t^(2^m) = t), N is prime with N &gt; 2^160 and N &gt; 4·2^(m/2), and
	/// 2^(m·i) mod N is not 1 for i up to 32 (MOV). Every check is made whatever the flags.
	/// </summary>
	public bool VerifyParams(int flags)
	{
		if (P == null)
			return false;
		int m = Field[0];
		BigInteger n = Curve.Order;
		ECFieldElement t = Curve.FromBigInteger(BigInteger.Two);
		bool ok = Enumerable.Range(2, m - 2).All(i => m % i != 0) && t.SquarePow(m).Equals(t)
		          && n.IsProbablePrime(50) && n.BitLength > 160
		          && n.Multiply(n).CompareTo(BigInteger.One.ShiftLeft(m + 4)) > 0;
		for (int i = 1; ok && i <= 32; i++)
			ok = !BigInteger.Two.ModPow(BigInteger.ValueOf((long) m * i), n).Equals(BigInteger.One);
		return ok;
	}

	/// <summary>
	/// A point of order N on the curve, not the point at infinity.
	/// </summary>
	public bool VerifyPublicKey(EcPoint Q)
	{
		return Validate(Q) != null;
	}

//------------------------------------------------------------
// Point compression (DSTU 4145: x with its last bit replaced by the trace of y/x)

	public uint[] ShrinkPoint(EcPoint Q)
	{
		return BaseField.FromBigInteger(new BigInteger(1, Dstu4145PointEncoder.EncodePoint(ToPoint(Q))));
	}

	/// <summary>
	/// Null when sk is no compressed point of order N.
	/// </summary>
	public EcPoint ExpandPoint(uint[] sk)
	{
		try
		{
			byte[] b = BigIntegers.AsUnsignedByteArray(BaseSize, BaseField.ToBigInteger(sk));
			return FromPoint(Dstu4145PointEncoder.DecodePoint(Curve, b));
		}
		catch (ArgumentException)
		{
			return null;
		}
	}

//------------------------------------------------------------
// Keys and multiplication

	/// <summary>
	/// A random d with 0 &lt; d &lt; N, from the generator given to the constructor.
	/// </summary>
	public BigInt GeneratePrivateKey()
	{
		BigInteger n = Curve.Order, d;
		byte[] b = new byte[(n.BitLength + 7) / 8];
		do
		{
			Rng.GetBytes(b);
			d = new BigInteger(1, b).ShiftRight(b.Length * 8 - n.BitLength);
		}
		while (d.SignValue == 0 || d.CompareTo(n) >= 0);
		Array.Clear(b, 0, b.Length);
		return new BigInt(d);
	}

	public EcPoint ScalarMul(BigInt k, EcPoint Q)
	{
		return FromPoint(ToPoint(Q).Multiply(k.Value));
	}

//------------------------------------------------------------
// Conversion

	private ECPoint ToPoint(EcPoint Q)
	{
		return Curve.CreatePoint(BaseField.ToBigInteger(Q.x), BaseField.ToBigInteger(Q.y));
	}

	private static EcPoint FromPoint(ECPoint q)
	{
		q = q.Normalize();
		if (q.IsInfinity)
			return new EcPoint(BaseField.FromBigInteger(BigInteger.Zero), BaseField.FromBigInteger(BigInteger.Zero));
		return new EcPoint(BaseField.FromBigInteger(q.AffineXCoord.ToBigInteger()),
		                   BaseField.FromBigInteger(q.AffineYCoord.ToBigInteger()));
	}

	private ECPoint Validate(EcPoint Q)
	{
		if (Curve == null || Q == null)
			return null;
		try
		{
			return Curve.ValidatePoint(BaseField.ToBigInteger(Q.x), BaseField.ToBigInteger(Q.y));
		}
		catch (ArgumentException)
		{
			return null;
		}
	}
}
}
