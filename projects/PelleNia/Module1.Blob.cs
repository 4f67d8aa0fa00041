/// <summary>
/// Fixed 20-byte native-layout value whose copy assignment and release are static pointer helpers,
/// forwarding to Module1.AssignBlob and Module1.ReleaseBlob for the copy and cleanup work.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 20)]
[System.Runtime.CompilerServices.NativeCppClass]
[Microsoft.VisualC.DebugInfoInPDB]
[Microsoft.VisualC.MiscellaneousBits(64)]
internal struct Blob {
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe void AssignFrom(Blob* target, Blob* source) => Module1.AssignBlob(target, source);

    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe void Release(Blob* target) => Module1.ReleaseBlob(target);
}
