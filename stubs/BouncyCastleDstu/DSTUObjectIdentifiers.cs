// Stands in for Org.BouncyCastle.Asn1.DSTU.DSTUObjectIdentifiers of the vendor's BouncyCastle fork:
// the Ukrainian OIDs of the GOST 34.311 hash and of the DSTU 4145 signature with it.
namespace Org.BouncyCastle.Asn1.DSTU
{
    public static class DSTUObjectIdentifiers
    {
        public static readonly DerObjectIdentifier Gost34311v1 = new DerObjectIdentifier("1.2.804.2.1.1.1.1.2.1");

        /// <summary>Поліноміальний базис</summary>
        public static readonly DerObjectIdentifier Dstu4145WithGost34311PB = new DerObjectIdentifier("1.2.804.2.1.1.1.1.3.1.1");

        /// <summary>Оптимальний нормальний базис</summary>
        public static readonly DerObjectIdentifier Dstu4145WithGost34311ONB = new DerObjectIdentifier("1.2.804.2.1.1.1.1.3.1.2");
    }
}
