/*
 * Exposes a native PKCS#11 library at a fixed path to C# through Cdecl P/Invoke declarations,
 * sequential-layout structs and the standard's numeric constants, with handles, counts and result
 * codes carried as 32-bit uint values. The class holds no state, so the standard's call order
 * rests with the caller: C_Initialize, a slot from C_GetSlotList, C_OpenSession, C_Login, a search
 * with the FindObjects trio, then signing, digesting or random bytes, and finally C_CloseSession
 * and C_Finalize. Each function returns a ckr_ code, and ckr_ok (0) alone means success.
 */
using System;
using System.Runtime.InteropServices;
using EvdeLia;


namespace ElneLio
{
    public class PKCS
    {
        /// <summary>
        /// Every DllImport below binds to this path; being const lets it serve as the attribute
        /// argument, and the runtime loads the library at the first call, so a missing file
        /// surfaces there as DllNotFoundException.
        /// </summary>
        public const string dllPath = "C:\\Program Files\\BKP Software\\CryptoProvider\\Providers#11\\dispatch.dll";

        /// <summary>
        /// One template entry: an attribute type from the cka_ constants, a pointer to its value
        /// and the value's length. Sequential layout keeps this order with natural padding, so an
        /// entry takes 12 bytes in a 32-bit process (4 + 4 + 4) and 24 in a 64-bit one (4, 4
        /// padding, 8, 4, 4 padding); a template passed as IntPtr has to use that stride, e.g. from
        /// Marshal.SizeOf.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ck_attribute
        {
            public uint m_Type;			/* attribute type */
            public IntPtr pValue;       /* attribute value */
            public uint ulValueLen;		/* attribute length in bytes */
        }

        /// <summary>
        /// A version as two bytes, the minor part counting hundredths: major 2 and minor 20 read as
        /// 2.20.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ck_version
        {
            public Byte major;//* major version number (integer portion) */
            public Byte minor;// * minor version number (hundredths portion) */
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct ck_info
        {
            ck_version CryptokiVersion; //* Cryptoki interface ver */

            char[] ManufacturerID; //[32]; /* blank padded */
            uint Flags; //* must be zero */
            char[] LibraryDescription; //[32]; /* blank padded */
            ck_version LibraryVersion; //* version of library */
        }


        /// <summary>
        /// Slot information, whose Flags bits are ckf_token_present, ckf_removable_device and
        /// ckf_hw_slot.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ck_slot_info
        {
            char[] SlotDescription; //[64]; /* blank padded */
            char[] ManufacturerID;  //[32]; /* blank padded */
            uint Flags;

            ck_version HardwareVersion; /* version of hardware */
            ck_version FirmwareVersion; /* version of firmware */
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct ck_token_info
        {
            public byte[] s_Label; //[32] /* blank padded */
            public byte[] ManufacturerID;//[32]  /* blank padded */
            public byte[] Model;//[16] /* blank padded */
            public byte[] SerialNumber;//[16] /* blank padded */
            /// <summary>
            /// A capability is tested by masking: with Flags 0x40D, Flags &amp; ckf_login_required
            /// is 0x4, so a login is needed, and ckf_token_initialized, ckf_user_pin_initialized
            /// and ckf_rng are set as well.
            /// </summary>
            public uint Flags;

            public uint ulMaxSessionCount;	/* max open sessions */
            public uint ulSessionCount;		/* open sessions */
            public uint ulMaxRwSessionCount;	/* max R/W open sessions */
            public uint ulRwSessionCount;	/* open R/W sessions */
            public uint ulMaxPinLen;		/* in bytes */
            public uint ulMinPinLen;		/* in bytes */
            public uint ulTotalPublicMemory;	/* in bytes */
            public uint ulFreePublicMemory;	/* in bytes */
            public uint ulTotalPrivateMemory;	/* in bytes */
            public uint ulFreePrivateMemory;	/* in bytes */
            public ck_version HardwareVersion;	/* version of hardware */
            public ck_version FirmwareVersion;	/* version of firmware */
            public byte[] UtcTime;//[16] /* time */
        }

        /// <summary>
        /// Names a mechanism by its ckm_ code plus an optional parameter block; mechanisms without
        /// one, such as ckm_sha256, take a zero pointer and length 0. C_SignInit and C_DigestInit
        /// take it by IntPtr, so the caller copies it into unmanaged memory first, e.g. with
        /// Marshal.StructureToPtr.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ck_mechanism
        {
            public uint mechanism;
            public IntPtr pParameter;
            public uint ulParameterLen;
        }

        /// <summary>
        /// A handle of 0 never names a session or object, so it serves as the empty value for uint
        /// handles such as phSession and phObject.
        /// </summary>
        public const uint ck_invalid_handle = 0;
        public const uint ckf_dont_block = 1;
        /// <summary>
        /// Bit OR'd into attribute types whose value is itself an array of attributes:
        /// cka_wrap_template is 0x40000000 | 0x211 = 0x40000211.
        /// </summary>
        public const uint ckf_array_attribute = 0x40000000;
        public const int ckn_surrender = 0;

        #region ck_token flags
        /// <summary>
        /// These three are slot flags for ck_slot_info.Flags and the rest are token flags for
        /// ck_token_info.Flags; the two sets reuse bit values (ckf_token_present and ckf_rng are
        /// both 0x1), so a bit's meaning depends on the structure it came from.
        /// </summary>
        public const uint ckf_token_present = 0x00000001;  /* a token is there */
        public const uint ckf_removable_device = 0x00000002;  /* removable devices*/
        public const uint ckf_hw_slot = 0x00000004; /* hardware slot */

        public const uint ckf_rng = 0x00000001;  /* has random #
	                                            generator */
        public const uint ckf_write_protected = 0x00000002;  /* token is
                                               write protected */
        public const uint ckf_login_required = 0x00000004;  /* user must
                                                login */
        public const uint ckf_user_pin_initialized = 0x00000008; /* normal user's
                                                PIN is set */

        public const uint ckf_restore_key_not_needed = 0x00000020; /* If it is set,
                                               that means the token doesn't
                                               * need to maintain object
                                               creation times, modification
                                               times, or access times.
                                               * */
        public const uint ckf_clock_on_token = 0x00000040; /* token has a
                                            clock */
        public const uint ckf_protected_authentication_path = 0x00000100; /* token has a
                                                PIN pad */
        public const uint ckf_dual_crypto_operations = 0x00000200; /* token supports
                                                simultaneous sign/encrypt
                                                * and decrypt/digest */
        public const uint ckf_token_initialized = 0x00000400; /* token is
                                           initialized */
        public const uint ckf_secondary_authentification = 0x00000800; /* token has a
                                               secondary
                                               authentication device */
        #endregion

        #region ck_user_Type
        public const uint cku_so = 0x0;
        /// <summary>
        /// userType values for C_Login: cku_so (0) logs in the security officer, cku_user (1) the
        /// normal user, and cku_context_specific (2) re-authenticates for one operation on a key
        /// with cka_always_authenticate.
        /// </summary>
        public const uint cku_user = 0x1;
        public const uint cku_context_specific = 0x2;
        #endregion

        #region ck_state
        /// <summary>
        /// Session states: read-only ones below 2, read/write from 2 up; a cku_user login moves a
        /// read/write public session (2) to cks_rw_user_functions (3).
        /// </summary>
        public const uint cks_ro_public_session = 0x00000000;
        public const uint cks_ro_user_functions = 0x00000001;
        public const uint cks_rw_public_session = 0x00000002;
        public const uint cks_rw_user_functions = 0x00000003;
        public const uint cks_rw_so_functions = 0x00000004;
        #endregion

        #region ck_session_info Flags
        /// <summary>
        /// The standard requires ckf_serial_session in every C_OpenSession call, so a read/write
        /// session uses ckf_rw_session | ckf_serial_session = 0x6 and a read-only one 0x4.
        /// </summary>
        public const uint ckf_rw_session = 0x00000002;
        public const uint ckf_serial_session = 0x00000004;
        #endregion

        #region
        /// <summary>
        /// Object classes, matched through a cka_class template entry: a search for private keys
        /// gives cka_class the 4-byte value of cko_private_key (3).
        /// </summary>
        public const uint cko_data = 0x0;
        public const uint cko_certificate = 0x00000001;
        public const uint cko_public_key = 0x00000002;
        public const uint cko_private_key = 0x00000003;
        public const uint cko_secret_key = 0x00000004;
        public const uint cko_hw_feature = 0x00000005;
        public const uint cko_domain_parameters = 0x00000006;
        public const uint cko_mechanism = 0x00000007;

        /// <summary>
        /// The top bit 0x80000000 opens a vendor range in each numbering here: object classes,
        /// hardware features, key types, certificate types, attributes, mechanisms and return
        /// codes.
        /// </summary>
        public const uint cko_vendor_defined = 0x80000000;
        #endregion

        #region ck_hw_features_type / hardware feature type
        public const uint ckh_monotonic_counter = 0x00000001;
        public const uint ckh_clock = 0x00000002;
        public const uint ckh_user_interface = 0x00000003;
        public const uint ckh_vendor_defined = 0x80000000;
        #endregion

        #region key types
        public const uint ckk_rsa = 0x00000000;
        public const uint ckk_dsa = 0x00000001;
        public const uint ckk_dh = 0x00000002;
        public const uint ckk_ecdsa = 0x00000003;
        public const uint ckk_kea = 0x00000005;
        public const uint ckk_generic_secret = 0x00000010;
        public const uint ckk_rc2 = 0x00000011;
        public const uint ckk_rc4 = 0x00000012;
        public const uint ckk_des = 0x00000013;
        public const uint ckk_des2 = 0x00000014;
        public const uint ckk_des3 = 0x00000015;
        public const uint ckk_cast = 0x00000016;
        public const uint ckk_cast3 = 0x00000017;
        public const uint ckk_cast5 = 0x00000018;
        /// <summary>
        /// ckk_cast128 and ckk_cast5 share 0x18, as do cka_ec_params and cka_ecdsa_params at 0x180,
        /// so a switch can carry only one label of each pair.
        /// </summary>
        public const uint ckk_cast128 = 0x00000018;
        public const uint ckk_rc5 = 0x00000019;
        public const uint ckk_idea = 0x0000001A;
        public const uint ckk_skipjack = 0x0000001B;
        public const uint ckk_baton = 0x0000001C;
        public const uint ckk_juniper = 0x0000001D;
        public const uint ckk_cdmf = 0x0000001E;
        public const uint ckk_aes = 0x0000001F;
        public const uint ckk_blowfish = 0x00000020;
        public const uint ckk_twofish = 0x00000021;
        public const uint ckk_vendor_defined = 0x80000000;
        #endregion

        #region certificate types
        /* The following certificate types are defined: */
        public const uint ckc_x_509 = 0x0;
        public const uint ckc_x_509_attr_cert = 0x00000001;
        public const uint ckc_wtls = 0x00000002;
        public const uint ckc_vendor_defined = 0x80000000;
        #endregion

        #region Attribute Types
        /* The following attribute types are defined: */
        public const uint cka_class = 0x0000;
        /// <summary>
        /// Attribute types for ck_attribute.m_Type; boolean attributes such as cka_sign or
        /// cka_token take a one-byte value.
        /// </summary>
        public const uint cka_token = 0x00000001;
        public const uint cka_private = 0x00000002;
        public const uint cka_label = 0x00000003;
        public const uint cka_application = 0x00000010;
        public const uint cka_value = 0x00000011;
        public const uint cka_object_id = 0x00000012;
        public const uint cka_certificate_type = 0x00000080;
        public const uint cka_issuer = 0x00000081;
        public const uint cka_serial_number = 0x00000082;
        public const uint cka_ac_issuer = 0x00000083;
        public const uint cka_owner = 0x00000084;
        public const uint cka_attr_types = 0x00000085;
        public const uint cka_trusted = 0x00000086;
        public const uint cka_certificate_category = 0x00000087;
        public const uint cka_java_midp_security_domain = 0x00000088;
        public const uint cka_url = 0x00000089;
        public const uint cka_hash_of_subject_public_key = 0x0000008A;
        public const uint cka_hash_of_issuer_public_key = 0x0000008B;
        public const uint cka_check_value = 0x00000090;
        public const uint cka_key_type = 0x00000100;
        public const uint cka_subject = 0x00000101;
        /// <summary>
        /// cka_id pairs objects that belong together, such as a certificate and its private key, so
        /// a template with cka_class and cka_id finds the key for a certificate.
        /// </summary>
        public const uint cka_id = 0x00000102;
        public const uint cka_sensitive = 0x00000103;
        public const uint cka_encrypt = 0x00000104;
        public const uint cka_decrypt = 0x00000105;
        public const uint cka_wrap = 0x00000106;
        public const uint cka_unwrap = 0x00000107;
        public const uint cka_sign = 0x00000108;
        public const uint cka_sign_recover = 0x00000109;
        public const uint cka_verify = 0x0000010A;
        public const uint cka_verify_recover = 0x0000010B;
        public const uint cka_derive = 0x0000010C;
        public const uint cka_start_date = 0x00000110;
        public const uint cka_end_date = 0x00000111;
        /// <summary>
        /// RSA public parts are big-endian byte strings, and cka_modulus_bits gives the key size,
        /// e.g. 2048, which fixes a signature at 2048 / 8 = 256 bytes.
        /// </summary>
        public const uint cka_modulus = 0x00000120;
        public const uint cka_modulus_bits = 0x00000121;
        public const uint cka_public_exponent = 0x00000122;
        public const uint cka_private_exponent = 0x00000123;
        public const uint cka_prime_1 = 0x00000124;
        public const uint cka_prime_2 = 0x00000125;
        public const uint cka_exponent_1 = 0x00000126;
        public const uint cka_exponent_2 = 0x00000127;
        public const uint cka_coefficient = 0x00000128;
        public const uint cka_prime = 0x00000130;
        public const uint cka_subprime = 0x00000131;
        public const uint cka_base = 0x00000132;
        public const uint cka_prime_bits = 0x00000133;
        public const uint cka_subprime_bits = 0x00000134;
        public const uint cka_value_bits = 0x00000160;
        public const uint cka_value_len = 0x00000161;
        public const uint cka_extractable = 0x00000162;
        public const uint cka_local = 0x00000163;
        public const uint cka_never_extractable = 0x00000164;
        public const uint cka_always_sensitive = 0x00000165;
        public const uint cka_key_gen_mechanism = 0x00000166;
        public const uint cka_modifiable = 0x00000170;
        public const uint cka_ecdsa_params = 0x00000180;
        public const uint cka_ec_params = 0x00000180;
        public const uint cka_ec_point = 0x00000181;
        public const uint cka_secondary_auth = 0x00000200;
        public const uint cka_auth_pin_flags = 0x00000201;
        /// <summary>
        /// A key with cka_always_authenticate true needs a C_Login as cku_context_specific after
        /// each init call before it can be used.
        /// </summary>
        public const uint cka_always_authenticate = 0x00000202;
        public const uint cka_wrap_with_trusted = 0x00000210;
        public const uint cka_wrap_template = (ckf_array_attribute | 0x00000211);
        public const uint cka_unwrap_template = (ckf_array_attribute | 0x00000212);
        public const uint cka_hw_feature_type = 0x00000300;
        public const uint cka_reset_on_init = 0x00000301;
        public const uint cka_has_reset = 0x00000302;
        public const uint cka_pixel_x = 0x00000400;
        public const uint cka_pixel_y = 0x00000401;
        public const uint cka_resolution = 0x00000402;
        public const uint cka_char_rows = 0x00000403;
        public const uint cka_char_columns = 0x00000404;
        public const uint cka_color = 0x00000405;
        public const uint cka_bits_per_pixel = 0x00000406;
        public const uint cka_char_sets = 0x00000480;
        public const uint cka_encoding_methods = 0x00000481;
        public const uint cka_mime_types = 0x00000482;
        public const uint cka_mechanism_type = 0x00000500;
        public const uint cka_required_cms_attributes = 0x00000501;
        public const uint cka_default_cms_attributes = 0x00000502;
        public const uint cka_supported_cms_attributes = 0x00000503;
        public const uint cka_allowed_mechanisms = (ckf_array_attribute | 0x00000600);

        public const uint cka_vendor_defined = 0x80000000;
        #endregion

        #region mechanism types
        /// <summary>
        /// Key-pair generation has code 0, so a zeroed ck_mechanism names it rather than no
        /// mechanism.
        /// </summary>
        public const uint ckm_rsa_pkcs_key_pair_gen = 0x0;
        /// <summary>
        /// ckm_rsa_pkcs applies PKCS #1 padding to the bytes as given, so the caller supplies an
        /// already encoded digest, while ckm_sha1_rsa_pkcs and its kind hash the raw message inside
        /// the token.
        /// </summary>
        public const uint ckm_rsa_pkcs = 0x00000001;
        public const uint ckm_md2_rsa_pkcs = 0x00000004;
        public const uint ckm_md5_rsa_pkcs = 0x00000005;
        public const uint ckm_sha1_rsa_pkcs = 0x00000006;
        /// <summary>
        /// Each digest mechanism fixes the output length: ckm_md5 16 bytes, ckm_sha_1 20,
        /// ckm_sha256 32, ckm_sha384 48, ckm_sha512 64.
        /// </summary>
        public const uint ckm_md2 = 0x00000200;
        public const uint ckm_md5 = 0x00000210;
        public const uint ckm_sha_1 = 0x00000220;
        public const uint ckm_sha256 = 0x00000250;
        public const uint ckm_sha384 = 0x00000260;
        public const uint ckm_sha512 = 0x00000270;
        public const uint ckm_ripemd128 = 0x00000230;
        public const uint ckm_ripemd160 = 0x00000240;
        public const uint ckm_vendor_defined = 0x80000000;
        #endregion

        #region mechanism flag

        /// <summary>
        /// Capability bits of a mechanism, several at once: 0x2800 is ckf_sign | ckf_verify, and
        /// ckf_hw (1) marks work done in hardware.
        /// </summary>
        public const uint ckf_hw = 0x00000001;   /* performed by HW */
        public const uint ckf_encrypt = 0x00000100;
        public const uint ckf_decrypt = 0x00000200; /* decrypt*/
        public const uint ckf_digest = 0x00000400; /* digest */
        public const uint ckf_sign = 0x00000800; /* sign*/
        public const uint ckf_sign_recover = 0x00001000; /* sign recover*/
        public const uint ckf_verify = 0x00002000; /* verify*/
        public const uint ckf_verify_recover = 0x00004000;   /* verify recover*/
        public const uint ckf_generate = 0x00008000; /* generate */
        public const uint ckf_generate_key_pair = 0x00010000; /* key pair gen*/
        public const uint ckf_wrap = 0x00020000;  /* wrap*/
        public const uint ckf_unwrap = 0x00040000; /* unwrap*/
        public const uint ckf_derive = 0x00080000;  /* derive*/
        public const uint ckf_ec_f_p = 0x00100000;   /* EC F_P*/
        public const uint ckf_ec_f_2m = 0x00200000;   /* EC F_2M*/
        public const uint ckf_ec_ecparameters = 0x00400000;   /* EC_Params*/
        public const uint ckf_ec_namedcurve = 0x00800000;   /* EC_curv*/
        public const uint ckf_ec_uncompress = 0x01000000;   /* EC_Uncompress*/
        public const uint ckf_ec_compress = 0x02000000;   /* EC_Compress*/
        public const uint ckf_extension = 0x80000000;   /* FLAG is extension*/
        #endregion

        #region return value
        /* The following return values are defined: */
        public const uint ckr_ok = 0x00000000;
        /// <summary>
        /// Every function below returns one of these codes; results are compared against ckr_ok
        /// (0), the only success value.
        /// </summary>
        public const uint ckr_cancel = 0x00000001;
        public const uint ckr_host_memory = 0x00000002;
        public const uint ckr_slot_id_invalid = 0x00000003;
        public const uint ckr_general_error = 0x00000005;
        public const uint ckr_function_failed = 0x00000006;
        public const uint ckr_arguments_bad = 0x00000007;
        public const uint ckr_no_event = 0x00000008;
        public const uint ckr_need_to_create_threads = 0x00000009;
        public const uint ckr_cant_lock = 0x0000000A;
        public const uint ckr_attribute_read_only = 0x00000010;
        public const uint ckr_attribute_sensitive = 0x00000011;
        public const uint ckr_attribute_type_invalid = 0x00000012;
        public const uint ckr_attribute_value_invalid = 0x00000013;
        public const uint ckr_data_invalid = 0x00000020;
        public const uint ckr_data_len_range = 0x00000021;
        public const uint ckr_device_error = 0x00000030;
        public const uint ckr_device_memory = 0x00000031;
        public const uint ckr_device_removed = 0x00000032;
        public const uint ckr_encrypted_data_invalid = 0x00000040;
        public const uint ckr_encrypted_data_len_range = 0x00000041;
        public const uint ckr_function_canceled = 0x00000050;
        public const uint ckr_function_not_parallel = 0x00000051;
        public const uint ckr_function_not_supported = 0x00000054;
        public const uint ckr_key_handle_invalid = 0x00000060;
        public const uint ckr_key_size_range = 0x00000062;
        public const uint ckr_key_type_inconsistent = 0x00000063;
        public const uint ckr_key_not_needed = 0x00000064;
        public const uint ckr_key_changed = 0x00000065;
        public const uint ckr_key_needed = 0x00000066;
        public const uint ckr_key_indigestible = 0x00000067;
        public const uint ckr_key_function_not_permitted = 0x00000068;
        public const uint ckr_key_not_wrappable = 0x00000069;
        public const uint ckr_key_unextractable = 0x0000006A;
        public const uint ckr_mechanism_invalid = 0x00000070;
        public const uint ckr_mechanism_param_invalid = 0x00000071;
        public const uint ckr_object_handle_invalid = 0x00000082;
        public const uint ckr_operation_active = 0x00000090;
        public const uint ckr_operation_not_initialized = 0x00000091;
        /// <summary>
        /// ckr_pin_incorrect comes from C_Login with a wrong PIN and ckr_pin_locked once the token
        /// refuses the PIN; neither leaves the session logged in.
        /// </summary>
        public const uint ckr_pin_incorrect = 0x000000A0;
        public const uint ckr_pin_invalid = 0x000000A1;
        public const uint ckr_pin_len_range = 0x000000A2;
        public const uint ckr_pin_expired = 0x000000A3;
        public const uint ckr_pin_locked = 0x000000A4;
        public const uint ckr_session_closed = 0x000000B0;
        public const uint ckr_session_count = 0x000000B1;
        public const uint ckr_session_handle_invalid = 0x000000B3;
        public const uint ckr_session_parallel_not_supported = 0x000000B4;
        public const uint ckr_session_read_only = 0x000000B5;
        public const uint ckr_session_exists = 0x000000B6;
        public const uint ckr_session_read_only_exists = 0x000000B7;
        public const uint ckr_session_read_write_so_exists = 0x000000B8;
        public const uint ckr_signature_invalid = 0x000000C0;
        public const uint ckr_signature_len_range = 0x000000C1;
        public const uint ckr_template_incomplete = 0x000000D0;
        public const uint ckr_template_inconsistent = 0x000000D1;
        public const uint ckr_token_not_present = 0x000000E0;
        public const uint ckr_token_not_recognized = 0x000000E1;
        public const uint ckr_token_write_protected = 0x000000E2;
        public const uint ckr_unwrapping_key_handle_invalid = 0x000000F0;
        public const uint ckr_unwrapping_key_size_range = 0x000000F1;
        public const uint ckr_unwrapping_key_type_inconsistent = 0x000000F2;
        public const uint ckr_user_already_logged_in = 0x00000100;
        public const uint ckr_user_not_logged_in = 0x00000101;
        public const uint ckr_user_pin_not_initialized = 0x00000102;
        public const uint ckr_user_type_invalid = 0x00000103;
        public const uint ckr_user_another_already_logged_in = 0x00000104;
        public const uint ckr_user_too_many_types = 0x00000105;
        public const uint ckr_wrapped_key_invalid = 0x00000110;
        public const uint ckr_wrapped_key_len_range = 0x00000112;
        public const uint ckr_wrapping_key_handle_invalid = 0x00000113;
        public const uint ckr_wrapping_key_size_range = 0x00000114;
        public const uint ckr_wrapping_key_type_inconsistent = 0x00000115;
        public const uint ckr_random_seed_not_supported = 0x00000120;
        public const uint ckr_random_no_rng = 0x00000121;
        /// <summary>
        /// The needed length is written back through the ref length parameter, so a second call
        /// with a buffer of that size can succeed.
        /// </summary>
        public const uint ckr_buffer_too_small = 0x00000150;
        public const uint ckr_saved_state_invalid = 0x00000160;
        public const uint ckr_information_sensitive = 0x00000170;
        public const uint ckr_state_unsaveable = 0x00000180;
        public const uint ckr_cryptoki_not_initialized = 0x00000190;
        public const uint ckr_cryptoki_already_initialized = 0x00000191;
        public const uint ckr_mutex_bad = 0x000001A0;
        public const uint ckr_mutex_not_locked = 0x000001A1;
        public const uint ckr_vendor_defined = 0x80000000;
        #endregion

        /// <summary>
        /// Must come before every other call; IntPtr.Zero passes no initialization arguments, and a
        /// second call returns ckr_cryptoki_already_initialized.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_Initialize(
            IntPtr pInitArgs);//NULL for default
        /// <summary>
        /// Ends use of the library, with IntPtr.Zero as the reserved argument; later calls need a
        /// new C_Initialize.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_Finalize(
            IntPtr pReserved); //NULL for reserve

        /// <summary>
        /// Two calls: with pSlotList null only the slot count goes to pulCount; a second call with
        /// an array of that length fills it, and a shorter array gives ckr_buffer_too_small.
        /// tokenPresent true keeps just slots holding a token.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_GetSlotList(
            Boolean tokenPresent,    //If tokenPresent is TRUE, the C_GetSlotList returns the IDs of just those slots with a token present
            uint[] pSlotList,
            ref uint pulCount);
        /// <summary>
        /// Receives token information as raw bytes rather than ck_token_info, so pInfo must be at
        /// least the native structure's size and fields are read from it by offset.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_GetTokenInfo(
            uint slotID,
            Byte[] pInfo);
        /// <summary>
        /// Writes the new session's handle to phSession, valid until C_CloseSession; IntPtr.Zero
        /// for pApplication and Notify means no callback.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_OpenSession(
            uint slotID,
            uint flags,
            IntPtr pApplication,
            IntPtr Notify,
            ref uint phSession);
        /// <summary>
        /// pPin is marshaled as a null-terminated ANSI string while ulPinLen gives its length, e.g.
        /// 6 for a six-character PIN. With ckf_protected_authentication_path set, the standard
        /// allows a null pPin and length 0 so the PIN is entered on the token's pad.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_Login(
            uint hSession,
            uint userType,
            [MarshalAs(UnmanagedType.LPStr)]String pPin,
            uint ulPinLen);

        /// <summary>
        /// pTemplate points to ulCount ck_attribute entries that an object must all match, and
        /// ulCount 0 matches every object; one search may be active per session.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_FindObjectsInit(
            uint hSession,
            IntPtr pTemplate,
            uint ulCount);

        /// <summary>
        /// phObject holds one uint, so ulMaxObjectCount 1 fits it; pulObjectCount comes back 0 once
        /// no matches remain, which ends the loop.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_FindObjects(
            uint hSession,
            ref uint phObject,
            uint ulMaxObjectCount,
            ref uint pulObjectCount);
        /// <summary>
        /// Ends the active search and is needed even after pulObjectCount reached 0, before
        /// C_FindObjectsInit can run again.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_FindObjectsFinal(
            uint hSession);

        /// <summary>
        /// hKey is a private-key handle from a search; ckr_operation_active results if signing is
        /// already under way in the session.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_SignInit(
            uint hSession,
            IntPtr pMechanism,
            uint hKey);


        /// <summary>
        /// A null pSignature makes the library write only the needed length to pulSignatureLen,
        /// e.g. 256 for a 2048-bit RSA key. Apart from that query and ckr_buffer_too_small, C_Sign
        /// ends the operation, so each signature starts with C_SignInit again.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_Sign(
            uint hSession,
            Byte[] pData,
            uint ulDataLen,
            Byte[] pSignature,
            ref uint pulSignatureLen);

        /// <summary>
        /// After this, either one C_Digest or C_DigestUpdate calls followed by C_DigestFinal
        /// completes the digest.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_DigestInit(
            uint hSession,
            IntPtr pMechanism);

        /// <summary>
        /// Uses the same null-buffer length query as C_Sign; a ckm_sha256 digest needs 32 bytes.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_Digest(
            uint hSession,
            Byte[] pData,
            uint ulDataLen,
            Byte[] pDigest,
            ref uint pulDigestLen);

        /// <summary>
        /// Ends the session's handle along with any search or operation in it; closing the last
        /// session on a token also ends its login.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_CloseSession(
            uint hSession);

        /// <summary>
        /// Parts are hashed in order, so hashing a file in 4096-byte chunks gives the same result
        /// as one C_Digest over all of it.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_DigestUpdate(
            uint hSession,
            Byte[] pPart,
            uint ulPartLen);

        /// <summary>
        /// Writes the result with the same length query and ends the multi-part operation.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_DigestFinal(
             uint hSession,
             Byte[] pDigest,
             ref uint pulDigestLen);

        /// <summary>
        /// pRandomData must be at least ulRandomLen bytes; tokens without a generator return
        /// ckr_random_no_rng.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_GenerateRandom(
             uint hSession,
             Byte[] pRandomData,
             uint ulRandomLen);

        /// <summary>
        /// With pValue zero, each entry's ulValueLen is set to the needed length; a second call
        /// with buffers of those sizes fills them. A sensitive value such as a private exponent
        /// gives ckr_attribute_sensitive.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint C_GetAttributeValue(
             uint hSession,
             uint hObject,
             IntPtr pTemplate,
             uint ulCount);

        /// <summary>
        /// Returns the marshaler's last platform error as uint; PKCS#11 outcomes come from each
        /// function's own return value.
        /// </summary>
        public static uint getLasterror() { return (uint)Marshal.GetLastWin32Error(); }
    }
}
