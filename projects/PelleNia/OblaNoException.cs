/*
 * Exception carrying a crypto error code. Message is rebuilt from Code on every read, and
 * serialization stores Code under the CryptoErrorCode key.
 */
namespace PelleNia;

[System.Serializable]
public class OblaNoException : System.SystemException, System.Runtime.Serialization.ISerializable {
    public OblaNoException(OblaNoErrorCode exc) {
        Code = exc;
    }

    /// <summary>
    /// Restores Code from the key GetObjectData writes, so the two names must stay identical or
    /// deserialization loses the code.
    /// </summary>
    protected OblaNoException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
        Code = (OblaNoErrorCode)info.GetValue("CryptoErrorCode", System.Type.GetType("PelleNia.OblaNoErrorCode"));
    }

    public override string Message => OblaNoError.GetErrorDescription(Code);

    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
        base.GetObjectData(info, context);
        info.AddValue("CryptoErrorCode", Code, System.Type.GetType("PelleNia.OblaNoErrorCode"));
    }

    /// <summary>
    /// Public mutable field; changing it also changes what Message reports.
    /// </summary>
    public OblaNoErrorCode Code;
}
