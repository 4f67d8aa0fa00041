/*
 * Static helpers that check and read a licence blob by passing its raw bytes unchanged to native
 * Module1 calls.
 */
namespace PelleNia {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    public class CLicence {

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool VerifyLicenceCRC([In] byte[] Licence) {
            // Any native result other than 1 throws OblaNoException with WrongContent, so this
            // method never returns false.
            if (Module1.VerifyLicenceChecksum(Licence) != 1) {
                throw new OblaNoException(OblaNoErrorCode.WrongContent);
            }
            return true;
        }

        public static void GetLicenceTime([In] byte[] Licence, out DateTime LicenceValidTime) {
            // The out value starts as default(DateTime), so if the native call leaves it unset the
            // caller sees DateTime.MinValue.
            LicenceValidTime = default(DateTime);
            Module1.ReadLicenceValidTime(Licence, ref LicenceValidTime);
        }

        public static int GetLicenceType([In] byte[] Licence) {
            byte licenceType = default(byte);
            Module1.ReadLicenceType(Licence, ref licenceType);
            // The byte is widened to int, so the result is always 0 to 255.
            return licenceType;
        }

        public CLicence() {
        }
    }
}
