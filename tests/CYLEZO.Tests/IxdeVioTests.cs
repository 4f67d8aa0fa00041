/*
 * Tests the IxdeVio primitives: the Gost34311 hash against fixed digests, Gost28147 modes and MAC,
 * Prng4145A, and the Ecc4145 curve with EcDHKD key agreement. Cipher and Curve257 create new
 * instances on every call. The cipher keeps sync and partial-block state between calls, so each
 * encryption and decryption must start from its own fresh instance.
 */
using System;
using System.Linq;
using System.Text;
using IxdeVio;
using Xunit;

namespace CYLEZO.Tests
{
    public class IxdeVioTests
    {
        /// <summary>
        /// Returns the digest as lowercase hex, two digits per byte; for "abc" the data goes in as
        /// 1 byte and then 2.
        /// </summary>
        private static string Hash(string message)
        {
            var digest = new Gost34311();
            var data = Encoding.ASCII.GetBytes(message);
            // Fed in two parts, so the partial-block carry is on the path.
            digest.Hash(data, 0, data.Length / 2);
            digest.Hash(data, data.Length / 2, data.Length - data.Length / 2);
            return string.Concat(digest.HashEnd().Select(b => b.ToString("x2")));
        }

        [Fact]
        public void Gost34311GivesThePublishedTestVectors()
        {
            // Even empty input, fed as two zero-length parts, gives a full 32-byte digest.
            Assert.Equal("ce85b99cc46752fffee35cab9a7b0278abb4c2d2055cff685af4912c49490f8d", Hash(""));
            Assert.Equal("f3134348c44fb1b2a277729e2285ebb5cb5e0f29c975bc753b70497c06a4d51d", Hash("abc"));
            Assert.Equal("b1c466d37519b82e8319819ff32595e047a28cb6f83eff1c6916a815a637fffa",
                         Hash("This is message, length=32 bytes"));
            Assert.Equal("471aba57a60a770d3a76130635c1fbea4ef14de51f78b4ae57dd893b62f55208",
                         Hash("Suppose the original message has length = 50 bytes"));
        }

        /// <summary>
        /// Builds the cipher from the s-box vector and the 32-byte key; sync is left out for the
        /// simple replacement mode M1 and set for the other modes and for MAC.
        /// </summary>
        private static Gost28147 Cipher(byte[] key, byte[] sync)
        {
            var sbox = Gost28147.getVector("CC82B866E73E2A9049A57F5301D4FB1DE2FBC3905E896A34D81D2F7501A7BC463B5920B6C76C4FEEF294830A1DA1D87593557F071C813B26AEF0D86DC249BAE4");
            var cipher = new Gost28147(sbox, key);
            if (sync != null) cipher.SetSync(sync);
            return cipher;
        }

        [Fact]
        public void Gost28147ModesDecryptWhatTheyEncrypt()
        {
            // Key bytes 7, 14, … 224, so no value wraps past 255.
            var key = Enumerable.Range(1, 32).Select(i => (byte)(i * 7)).ToArray();
            var sync = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            // 38 bytes: four 8-byte blocks and a 6-byte tail, so the counter and feedback modes
            // must handle a partial block.
            var plain = Encoding.ASCII.GetBytes("Sixteen bytes ok" + "and then twenty-one...");

            // Simple replacement gets exactly 16 bytes, two whole blocks.
            var ecb = plain.Take(16).ToArray();
            Cipher(key, null).M1Enc(ecb, ecb.Length);
            Assert.NotEqual(plain.Take(16), ecb);
            Cipher(key, null).M1Dec(ecb, ecb.Length);
            Assert.Equal(plain.Take(16), ecb);

            var counter = (byte[])plain.Clone();
            Cipher(key, sync).M2Enc(counter, counter.Length);
            Assert.NotEqual(plain, counter);
            Cipher(key, sync).M2Dec(counter, counter.Length);
            Assert.Equal(plain, counter);

            // CFB carries a partial block across calls.
            var feedback = (byte[])plain.Clone();
            var enc = Cipher(key, sync);
            // Encrypting 5 bytes and then 33 must give the same result that one decrypt call over
            // all 38 undoes.
            enc.M3Enc(feedback, 0, 5);
            enc.M3Enc(feedback, 5, feedback.Length - 5);
            Assert.NotEqual(plain, feedback);
            Cipher(key, sync).M3Dec(feedback, feedback.Length);
            Assert.Equal(plain, feedback);
        }

        [Fact]
        public void Gost28147MacAcceptsItsDataAndRejectsAChange()
        {
            // Key bytes run down from 255 to 224.
            var key = Enumerable.Range(0, 32).Select(i => (byte)(255 - i)).ToArray();
            var data = Encoding.ASCII.GetBytes("message of more than sixteen bytes");
            // Sender and receiver both start from the same all-zero sync, so only the data decides
            // the MAC.
            var zero = new byte[8];

            var mac = new byte[4];
            var sender = Cipher(key, zero);
            sender.MAC(data, data.Length);
            sender.GetMAC4(mac);

            var receiver = Cipher(key, zero);
            receiver.MAC(data, data.Length);
            Assert.True(receiver.CheckMAC4(mac));

            // Flipping one bit of one byte must change the 4-byte MAC.
            data[3] ^= 1;
            var forged = Cipher(key, zero);
            forged.MAC(data, data.Length);
            Assert.False(forged.CheckMAC4(mac));
        }

        [Fact]
        public void Prng4145AGivesNoZeroBytesWhenAsked()
        {
            var bytes = new byte[4096];
            new Prng4145A().GetNonZeroBytes(bytes);
            Assert.DoesNotContain((byte)0, bytes);
            // More than 200 different values in 4096 bytes is a rough check that the output is
            // spread out.
            Assert.True(bytes.Distinct().Count() > 200);
        }

        private static Ecc4145 Curve257()
        {
            var ecc = new Ecc4145(new Prng4145A());
            // SetStdCurve returns true when the standard curve of that size was set.
            Assert.True(ecc.SetStdCurve(257, false));
            return ecc;
        }

        [Fact]
        public void EcDHKDSenderAndReceiverDeriveTheSameKeys()
        {
            var ecc = Curve257();
            var dh = new EcDHKD(257, false, ecc.GetBasePoint());
            var d = ecc.GeneratePrivateKey();
            // Q = d·P acts as the receiver's public key; the result holds two keys at [0] and [1]
            // and the point to send at [2], and the receiver recovers both keys with d.
            var sent = dh.DeriveKeySend(ecc.ScalarMul(d, ecc.EcP));
            var received = dh.DeriveKeyReceive((EcPoint)sent[2], d);
            Assert.Equal((byte[])sent[0], (byte[])received[0]);
            Assert.Equal((byte[])sent[1], (byte[])received[1]);
            Assert.NotEqual((byte[])sent[0], (byte[])sent[1]);

            // A point off the curve is refused.
            var r = (EcPoint)sent[2];
            // Changing y moves the point off the curve, so DeriveKeyReceive returns null instead
            // of keys.
            r.y[0] ^= 1;
            Assert.Null(dh.DeriveKeyReceive(r, d));
        }

        [Fact]
        public void Ecc4145StandardCurveIsValidAndItsPointsSurviveCompression()
        {
            var ecc = Curve257();
            Assert.True(ecc.VerifyParams(0));

            var q = ecc.ScalarMul(ecc.GeneratePrivateKey(), ecc.EcP);
            // A compressed point must expand back to the same x and y.
            var expanded = ecc.ExpandPoint(ecc.ShrinkPoint(q));
            Assert.Equal(q.x, expanded.x);
            Assert.Equal(q.y, expanded.y);
        }
    }
}
