/*
 * Native-layout structs whose SpecialName helpers route copy assignment, and for ValueRecord
 * destruction, through Module1 routines that work on pointers to existing instances.
 */
namespace std {
    /// <summary>
    /// Fixed at 28 bytes; besides assignment it exposes a destroy hook that forwards to
    /// Module1.DestroyValueRecord.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 28)]
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.DebugInfoInPDB]
    [System.Runtime.CompilerServices.UnsafeValueType]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    internal struct ValueRecord {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(ValueRecord* target, ValueRecord* source) => Module1.AssignValueRecord(target, source);

        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void DestroyValue(ValueRecord* target) => Module1.DestroyValueRecord(target);
    }

    [Microsoft.VisualC.MiscellaneousBits(64)]
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.DebugInfoInPDB]
    internal struct ReferenceRecord {
        /// <summary>
        /// Assignment is delegated whole to Module1.AssignReferenceRecord.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(ReferenceRecord* target, ReferenceRecord* source) => Module1.AssignReferenceRecord(target, source);
    }

    [Microsoft.VisualC.MiscellaneousBits(64)]
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.DebugInfoInPDB]
    internal struct Allocator {
        /// <summary>
        /// Assignment does nothing, so copying one Allocator over another leaves the target as it
        /// was. This matches the allocator arguments being ignored in Module1.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(Allocator* target, Allocator* source) {
        }
    }

    [Microsoft.VisualC.MiscellaneousBits(64)]
    [System.Runtime.CompilerServices.NativeCppClass]
    [Microsoft.VisualC.DebugInfoInPDB]
    internal struct RangeRecord {
        /// <summary>
        /// Assignment is delegated whole to Module1.AssignRangeRecord.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void AssignFrom(RangeRecord* target, RangeRecord* source) => Module1.AssignRangeRecord(target, source);
    }
}
