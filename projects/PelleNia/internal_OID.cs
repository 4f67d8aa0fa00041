/*
 * Declares three native-layout structs whose copy and destroy helpers take raw pointers and pass
 * them straight to Module1, with no managed checks.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

/// <summary>
/// Sequential layout with Size fixed at 12, so sizeof and pointer arithmetic over this type use 12
/// bytes whatever fields are declared.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=12)]
[NativeCppClass()]
internal struct ObjectIdentifier {
    [SpecialName()]
    public static unsafe void CopyFrom(ObjectIdentifier* pthis, ObjectIdentifier* that) {
        Module1.CopyObjectIdentifier(pthis, that);
    }
    
    [SpecialName()]
    public static unsafe void Destroy(ObjectIdentifier* pthis) {
        Module1.DestroyObjectIdentifier(pthis);
    }
}

[NativeCppClass()]
internal struct NativeValueHolder {
    [SpecialName()]
    public static unsafe void CopyFrom(NativeValueHolder* pthis, NativeValueHolder* that) {
        Module1.CopyNativeValueHolder(pthis, that);
    }
}

[NativeCppClass()]
internal struct NativeValueWrapper {
    [SpecialName()]
    public static unsafe void CopyFrom(NativeValueWrapper* pthis, NativeValueWrapper* that) {
        Module1.CopyNativeValueWrapper(pthis, that);
    }
}
