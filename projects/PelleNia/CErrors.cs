/*
 * Declares three enumerations: result codes for library operations, a certificate subject's role,
 * and a subject's service subtype. OblaNoErrorCode is the code an OblaNoException carries, and
 * callbacks receive it as a plain int. Apart from NoError, which is 0, its values fall in three
 * bands that begin at 4096, 12289 and 16385.
 */
namespace PelleNia {
    /// <summary>
    /// The values have gaps: 12295, 12300 and 12301 are skipped. Casting an arbitrary int to this
    /// type can therefore give a value with no name, so check it with Enum.IsDefined before relying
    /// on ToString.
    /// </summary>
    public enum OblaNoErrorCode {
        
        EndOfEnum = 16386,
        
        StorageFailed = 16385,
        
        ClearFailed = 12304,
        
        DeleteFailed = 12303,
        
        ReadOnly = 12302,
        
        GUIError = 12299,
        
        GUICancel = 12298,
        
        CannotDecodeKey = 12297,
        
        CannotEncodeKey = 12296,
        
        WriteFile = 12294,
        
        ReadFile = 12293,
        
        CannotOpenSession = 12292,
        
        PinExpired = 12291,
        
        IncorectPIN = 12290,
        
        BadModuleID = 12289,
        
        BadCRL = 4133,
        
        TSPServerCertNotFound = 4132,
        
        OCSPServerCertNotFound = 4131,
        
        CertNotFoundByOCSP = 4130,
        
        ExternalContentExpected = 4129,
        
        OfflineMode = 4128,
        
        SharedKeyCreationFailed = 4127,
        
        DifferentParamsForDH = 4126,
        
        WrongCRLDistributionPoint = 4125,
        
        BadStatusByOCSP = 4124,
        
        OCSPQueryFailed = 4123,
        
        NoTimeStamp = 4122,
        
        BadTimeStamp = 4121,
        
        BadPassword = 4120,
        
        WrongImito = 4119,
        
        NotARecipient = 4118,
        
        UnableToGetTimeStamp = 4117,
        
        NoValidCRLPresent = 4116,
        
        CRLVerificationFailed = 4115,
        
        CertChainInvalid = 4114,
        
        CertRevoked = 4113,
        
        CertExpired = 4112,
        
        CertNotFound = 4111,
        
        CertNotFoundForPrivateKey = 4110,
        
        HTTP_BadResponce = 4109,
        
        HTTP_SendError = 4108,
        
        WrongContent = 4107,
        
        NotVerified = 4106,
        
        WrongSignature = 4105,
        
        EncodeDecodeFailed = 4104,
        
        CryptError = 4103,
        
        PRNG_NotInited = 4102,
        
        FileError = 4101,
        
        FileNotFound = 4100,
        
        InvalidArgs = 4099,
        
        NotInitialized = 4098,
        
        NotEnoughMemory = 4097,
        
        Unknown = 4096,
        
        NoError = 0,
    }
    
    /// <summary>
    /// Covers 0 through 5 with no gaps, and euSubjectTypeNone is 0, so a default-initialised field
    /// of this type reads as None.
    /// </summary>
    public enum SubjectType {
        
        euSubjectTypeCAAdmin = 5,
        
        euSubjectTypeEndUser = 4,
        
        euSubjectTypeRAAdmin = 3,
        
        euSubjectTypeCAServer = 2,
        
        euSubjectTypeCA = 1,
        
        euSubjectTypeNone = 0,
    }
    
    /// <summary>
    /// Covers 0 through 3. As with SubjectType, default(SubjSubType) is euSubjSubTypeNone.
    /// </summary>
    public enum SubjSubType {
        
        euSubjSubTypeOCSP = 3,
        
        euSubjSubTypeTSP = 2,
        
        euSubjSubTypeCMP = 1,
        
        euSubjSubTypeNone = 0,
    }
}
