internal partial class Module1 {
    /// <summary>
    /// Succeeds only when the status int at offset 8 is 0 (the value DateTime2ODT writes) and the
    /// conversion of the leading double returns nonzero. A nonzero status short-circuits the test,
    /// so the conversion is never attempted and sysTime is left untouched.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool TryGetSystemTime(ATL.COleDateTime* dateTime, _SYSTEMTIME* sysTime) {
        return ((*(int*)((nint)dateTime + 8)) == 0) && (VariantTimeToSystemTime(*((double*)dateTime), sysTime) != 0) ? true : false;
    }
    /// <summary>
    /// Writes the converted double into the first eight bytes and records valid or invalid in the
    /// status field at offset 8, so a later TryGetSystemTime reflects whether this conversion
    /// worked. It returns the same pointer for chaining.
    /// </summary>
    internal static unsafe ATL.COleDateTime* SetFromSystemTime(ATL.COleDateTime* dateTime, _SYSTEMTIME* systimeSrc) {
        *(int*)((nint)dateTime + 8) = ConvertSystemTimeToVariantTime(systimeSrc, (double*)dateTime) != 0 ? (int)ATL.COleDateTime.DateTimeStatus.valid : (int)ATL.COleDateTime.DateTimeStatus.invalid;
        return dateTime;
    }
    /// <summary>
    /// Runs the same system-time-to-double conversion as SetFromSystemTime but leaves the status
    /// field as it was. It returns the raw result, nonzero on success, instead of the object.
    /// </summary>
    internal static unsafe int ConvertToSystemTime(ATL.COleDateTime* dateTime, _SYSTEMTIME* systimeSrc) => ConvertSystemTimeToVariantTime(systimeSrc, (double*)dateTime);
    /// <summary>
    /// Reads the leading double without looking at the status field.
    /// </summary>
    internal static unsafe double GetVariantDate(ATL.COleDateTime* dateTime) => *(double*)dateTime;
    /// <summary>
    /// Zero and positive values pass through. For a negative value the fraction is mirrored around
    /// the integer above: -1.25 gives ceil -1, then -1 - (-0.25) = -0.75. Whole negatives such as
    /// -2 stay unchanged.
    /// </summary>
    internal static double CeilingPreservingSign(double date) {
        if (date >= 0.0)
            return date;
        double rounded = ceil(date);
        return rounded - (date - rounded);
    }
    /// <summary>
    /// Inverse of CeilingPreservingSign for negative inputs, mirroring around the integer below.
    /// For -0.75, floor is -1, then -1 + 0.75 - 1 = -1.25, so the two functions round-trip each
    /// other on negative non-integers.
    /// </summary>
    internal static double FloorPreservingSign(double value) {
        if (value >= 0.0)
            return value;
        double rounded = System.Math.Floor(value);
        return rounded - value + rounded;
    }
    /// <summary>
    /// The array is sized from GetBlobSize, so an empty blob yields a zero-length array and
    /// GetBlobData is never read.
    /// </summary>
    internal static unsafe byte[] Blob2BA(Blob* blob) {
        byte[] destination = new byte[(int)GetBlobSize(blob)];
        if ((uint)GetBlobSize(blob) > 0U) {
            if (destination == null)
                return null;
            System.Runtime.InteropServices.Marshal.Copy((System.IntPtr)GetBlobData(blob), destination, 0, (int)GetBlobSize(blob));
        }
        return destination;
    }
    /// <summary>
    /// A null array fails on the Length read before the blob is resized. An empty array only
    /// resizes. The copy length is re-read from GetBlobSize after ResizeBlob rather than taken from
    /// the array.
    /// </summary>
    internal static unsafe Blob* BA2Blob(byte[] @var, Blob* blob) {
        ResizeBlob(blob, (uint)@var.Length);
        if (@var.Length != 0) {
            System.IntPtr destination = (System.IntPtr)GetBlobData(blob);
            System.Runtime.InteropServices.Marshal.Copy(@var, 0, destination, (int)GetBlobSize(blob));
        }
        return blob;
    }
    /// <summary>
    /// Destructor with an optional free: flags bit 0 set destroys and frees the memory, bit 0 clear
    /// only destroys and leaves the storage with its owner. The pointer is returned either way and
    /// must not be dereferenced after a freeing call.
    /// </summary>
    internal static unsafe void* DestroyUserContext(CUserContext* context, uint flags) {
        DestructUserContext(context);
        if ((flags & 1U) > 0U)
            delete((void*)context);
        return (void*)context;
    }
    /// <summary>
    /// Same destroy-then-optionally-free pattern as DestroyUserContext, keyed on bit 0 of flags.
    /// </summary>
    internal static unsafe void* DestroyPKIInteger(PKIInteger* value, uint flags) {
        DestructPKIInteger(value);
        if ((flags & 1U) > 0U)
            delete((void*)value);
        return (void*)value;
    }
    /// <summary>
    /// Placement form: allocates nothing, ignores size and returns the given address, so
    /// construction happens in storage the caller already holds.
    /// </summary>
    internal static unsafe void* PlacementNew(uint size, void* _Where) => _Where;
    /// <summary>
    /// Placement counterpart that releases nothing. ConstructElementAt calls it when a copy
    /// construction throws, leaving the slot's storage with its owner.
    /// </summary>
    internal static unsafe void delete(void* pointer, void* place) {
    }
    /// <summary>
    /// Zeroes only the first int, the slot that iterators use for their owning container.
    /// </summary>
    internal static unsafe std._Iterator_base* ResetIterator(std._Iterator_base* iterator) {
        *(int*)iterator = 0;
        return iterator;
    }
    /// <summary>
    /// OcspTable keeps element pointers at offset 4 (first), 8 (last) and 12 (end of capacity).
    /// Iterators hold the table at offset 0 and an element pointer at offset 4. A begin iterator
    /// points at first, after checking that first does not lie past last.
    /// </summary>
    internal static unsafe std.VectorIterator* CreateBeginIterator(std.OcspTable* table, std.VectorIterator* iterator) {
        OCSPUrlTable* _Ptr;
        _Ptr = (OCSPUrlTable*)*(int*)((nint)table + 4);
        *(int*)iterator = 0;
        // An inverted range calls the CRT invalid-parameter handler before the iterator is filled
        // in.
        if ((nuint)(nint)_Ptr > (uint)(*(int*)((nint)table + 8)))
            _invalid_parameter_noinfo();
        *(int*)iterator = (int)table;
        *(int*)((nint)iterator + 4) = (int)_Ptr;
        return iterator;
    }
    /// <summary>
    /// Builds the end iterator at last, under the same first &lt;= last check as the begin form.
    /// </summary>
    internal static unsafe std.VectorIterator* CreateEndIterator(std.OcspTable* table, std.VectorIterator* iterator) {
        OCSPUrlTable* _Ptr;
        _Ptr = (OCSPUrlTable*)*(int*)((nint)table + 8);
        *(int*)iterator = 0;
        if ((uint)(*(int*)((nint)table + 4)) > (nuint)(nint)_Ptr)
            _invalid_parameter_noinfo();
        *(int*)iterator = (int)table;
        *(int*)((nint)iterator + 4) = (int)_Ptr;
        return iterator;
    }
    /// <summary>
    /// Element count is the byte span last - first divided by the 56-byte element size, and a table
    /// with no storage (first 0) reports 0. Example: first 4096 and last 4320 span 224 bytes,
    /// giving 4.
    /// </summary>
    internal static unsafe uint GetVectorSize(std.OcspTable* table) {
        uint _First;
        _First = (uint)(*(int*)((nint)table + 4));
        return _First == 0U ? 0U : (uint)((*(int*)((nint)table + 8) - (int)_First) / 56);
    }
    /// <summary>
    /// The table must not already own storage, since the three pointers are overwritten without
    /// being freed or destroyed. Capacity 0 leaves all three null and returns false.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AllocateVector(std.OcspTable* table, uint _Capacity) {
        *(int*)((nint)table + 4) = 0;
        *(int*)((nint)table + 8) = 0;
        *(int*)((nint)table + 12) = 0;
        if (_Capacity == 0U)
            return false;
        // Capacities above the GetMaxSize limit throw a length error before any allocation.
        if (_Capacity > 76695844U)
            ThrowLengthError();
        // New storage starts empty (last equals first), and end sits capacity * 56 bytes later:
        // capacity 3 at 4096 puts end at 4264.
        OCSPUrlTable* ocspUrlTablePtr = AllocateElements((std.Allocator*)table, _Capacity);
        *(int*)((nint)table + 4) = (int)ocspUrlTablePtr;
        *(int*)((nint)table + 8) = (int)ocspUrlTablePtr;
        *(int*)((nint)table + 12) = (int)_Capacity * 56 + (int)ocspUrlTablePtr;
        return true;
    }
    /// <summary>
    /// Destroys each element from first up to last, frees the block through first, then nulls all
    /// three pointers. A table without storage skips straight to the zeroing, so a second call does
    /// no further work.
    /// </summary>
    internal static unsafe void FreeVector(std.OcspTable* table) {
        uint firstAddress = (uint)(*(int*)((nint)table + 4));
        if ((long)firstAddress != 0L) {
            OCSPUrlTable* Last = (OCSPUrlTable*)*(int*)((nint)table + 8);
            OCSPUrlTable* current = (OCSPUrlTable*)firstAddress;
            if ((long)current != (long)Last) {
                do {
                    DestructOcspUrlTable(current);
                    current = (OCSPUrlTable*)((uint)current + 56U);
                }
                while ((long)current != (long)Last);
            }
            delete((void*)*(int*)((nint)table + 4));
        }
        *(int*)((nint)table + 4) = 0;
        *(int*)((nint)table + 8) = 0;
        *(int*)((nint)table + 12) = 0;
    }
    /// <summary>
    /// Returns the holder unchanged; the allocator argument is not stored.
    /// </summary>
    internal static unsafe std.AllocatorHolder* InitializeWithAllocator(std.AllocatorHolder* holder, std.Allocator* _Al) => holder;
    /// <summary>
    /// Fixed element-count limit, the same one AllocateVector checks and GetAllocatorMaxSize
    /// reports.
    /// </summary>
    internal static unsafe uint GetMaxSize(std.OcspTable* table) => 76695844U;
    /// <summary>
    /// Destroys [first, last) in 56-byte steps, and an empty range returns at once. last must be a
    /// whole number of elements after first, or the loop never meets it.
    /// </summary>
    internal static unsafe void DestroyRange(std.OcspTable* table, OCSPUrlTable* _First, OCSPUrlTable* _Last) {
        OCSPUrlTable* First = _First;
        if ((long)_First == (long)_Last)
            return;
        do {
            DestructOcspUrlTable(First);
            First = (OCSPUrlTable*)((uint)First + 56U);
        }
        while ((long)First != (long)_Last);
    }
    /// <summary>
    /// Frees the block through delete; count is not used.
    /// </summary>
    internal static unsafe void DeallocateElements(std.Allocator* allocator, OCSPUrlTable* _Ptr, uint count) => delete((void*)_Ptr);
    /// <summary>
    /// Requires a non-null container with first &lt;= ptr &lt;= last, read at offsets 4 and 8 of
    /// the container. The end position itself is allowed; anything else runs the invalid-parameter
    /// handler.
    /// </summary>
    internal static unsafe std.VectorIterator* CreateIteratorAt(std.VectorIterator* iterator, OCSPUrlTable* _Ptr, std._Container_base* _Pvector) {
        *(int*)iterator = 0;
        if (_Pvector == null || (uint)(*(int*)((nint)_Pvector + 4)) > (nuint)(nint)_Ptr || (nuint)(nint)_Ptr > (uint)(*(int*)((nint)_Pvector + 8)))
            _invalid_parameter_noinfo();
        *(int*)iterator = (int)_Pvector;
        *(int*)((nint)iterator + 4) = (int)_Ptr;
        return iterator;
    }
    /// <summary>
    /// Zeroes the first int only.
    /// </summary>
    internal static unsafe std.IterationState* ClearState(std.IterationState* state) {
        *(int*)state = 0;
        return state;
    }
    internal static unsafe uint GetAllocatorMaxSize(std.Allocator* allocator) => 76695844U;
    /// <summary>
    /// Same empty-range check and 56-byte stepping as the table form; the allocator is unused.
    /// </summary>
    internal static unsafe void DestroyRange(OCSPUrlTable* _First, OCSPUrlTable* _Last, std.Allocator* _Al) {
        OCSPUrlTable* First = _First;
        if ((long)_First == (long)_Last)
            return;
        do {
            DestructOcspUrlTable(First);
            First = (OCSPUrlTable*)((uint)First + 56U);
        }
        while ((long)First != (long)_Last);
    }
    /// <summary>
    /// Returns a default tag; only the type matters, for picking an overload.
    /// </summary>
    internal static unsafe std._Nonscalar_ptr_iterator_tag GetIteratorTag(OCSPUrlTable** first, OCSPUrlTable** last) => default;
    /// <summary>
    /// Tagged overload with the same loop, advancing the parameter itself.
    /// </summary>
    internal static unsafe void DestroyRange(OCSPUrlTable* _First, OCSPUrlTable* _Last, std.Allocator* _Al, std._Nonscalar_ptr_iterator_tag pointerTag) {
        if ((long)_First == (long)_Last)
            return;
        do {
            DestructOcspUrlTable(_First);
            _First = (OCSPUrlTable*)((uint)_First + 56U);
        }
        while ((long)_First != (long)_Last);
    }
    internal static unsafe void DestroyElement(std.Allocator* allocator, OCSPUrlTable* _Ptr) => DestructOcspUrlTable(_Ptr);
    internal static unsafe OCSPUrlTable* GetIteratorPointer(std.VectorIterator* _It) => (OCSPUrlTable*)*(int*)((nint)_It + 4);
    internal static unsafe std._Nonscalar_ptr_iterator_tag GetIteratorTag(std.VectorIterator* iterator, OCSPUrlTable** pointer) => default;
    internal static unsafe void DestroyElement(OCSPUrlTable* _Ptr) => DestructOcspUrlTable(_Ptr);
    /// <summary>
    /// Same destroy-then-optionally-free pattern, keyed on bit 0 of flags.
    /// </summary>
    internal static unsafe void* DestroyElementWithFlag(OCSPUrlTable* element, uint flags) {
        DestructOcspUrlTable(element);
        if ((flags & 1U) > 0U)
            delete((void*)element);
        return (void*)element;
    }
    /// <summary>
    /// Copy-constructs *_Val into the slot at _Ptr. A null slot is skipped yet still marked
    /// constructed. If the copy throws, the finally block calls the no-op placement delete and the
    /// exception propagates to the caller.
    /// </summary>
    internal static unsafe void ConstructElementAt(std.Allocator* allocator, OCSPUrlTable* _Ptr, OCSPUrlTable* _Val) {
        OCSPUrlTable* target;
        void* place = (void*)_Ptr;
        target = _Ptr;
        bool constructed = false;
        try {
            if (_Ptr != null)
                CopyConstructOcspUrlTable(_Ptr, _Val);
            constructed = true;
        }
        finally {
            if (!constructed)
                delete((void*)target, place);
        }
    }
    internal static unsafe OCSPUrlTable* GetIteratorPointer(std.VectorIterator* _It, std._Different_checked_iterator_base_type_tag tag) => (OCSPUrlTable*)*(int*)((nint)_It + 4);
    /// <summary>
    /// Allocator-free twin of the previous method with identical behaviour.
    /// </summary>
    internal static unsafe void ConstructElementAt(OCSPUrlTable* _Ptr, OCSPUrlTable* _Val) {
        OCSPUrlTable* target;
        void* place = (void*)_Ptr;
        target = _Ptr;
        bool constructed = false;
        try {
            if (_Ptr != null)
                CopyConstructOcspUrlTable(_Ptr, _Val);
            constructed = true;
        }
        finally {
            if (!constructed)
                delete((void*)target, place);
        }
    }
    /// <summary>
    /// Reads the element pointer at offset 4 without the container check that the comparisons
    /// perform.
    /// </summary>
    internal static unsafe OCSPUrlTable* GetIteratorCurrent(std.VectorIterator* iterator) => (OCSPUrlTable*)*(int*)((nint)iterator + 4);
    /// <summary>
    /// Thin wrappers over the CRT 64-bit time functions. The gmtime and localtime forms fill _Tm
    /// and return the CRT error code, 0 on success.
    /// </summary>
    internal static unsafe int ToUtcTm(tm* _Tm, long* _Time) => _gmtime64_s(_Tm, _Time);
    internal static unsafe int ToLocalTm(tm* _Tm, long* _Time) => _localtime64_s(_Tm, _Time);
    internal static unsafe long ToTimeT(tm* _Tm) => _mktime64(_Tm);
    /// <summary>
    /// Maps a native status onto the crypto error enum. Only 0, 7, 12 and 13 get named members.
    /// Every other value, including 1-6 and 8-11, is offset by 12288, so 5 becomes 12293 and -1
    /// becomes 12287.
    /// </summary>
    internal static PelleNia.OblaNoErrorCode ToCryptoErrorCode(int x) {
        switch (x) {
            case 0:
                return PelleNia.OblaNoErrorCode.NoError;
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
                // These cases fall through to the shared offset after the switch.
                break;
            case 7:
                return PelleNia.OblaNoErrorCode.FileNotFound;
            case 8:
            case 9:
            case 10:
            case 11:
                break;
            case 12:
                return PelleNia.OblaNoErrorCode.CertNotFound;
            case 13:
                return PelleNia.OblaNoErrorCode.BadPassword;
            default:
                return (PelleNia.OblaNoErrorCode)(x + 12288);
        }
        return (PelleNia.OblaNoErrorCode)(x + 12288);
    }
    /// <summary>
    /// Initializes the import record by treating its start as an auth record. ReleaseImport undoes
    /// this through the matching auth release, so the two calls must be paired.
    /// </summary>
    internal static unsafe nki.NKIImport_t* InitImport(nki.NKIImport_t* importData) {
        InitAuth((nki.NKIAuth_t*)importData);
        return importData;
    }
    internal static unsafe void ReleaseImport(nki.NKIImport_t* importData) => ReleaseAuth((nki.NKIAuth_t*)importData);
    /// <summary>
    /// Same CRT wrappers as ToUtcTm, ToLocalTm and ToTimeT.
    /// </summary>
    internal static unsafe int ToUtcTmChecked(tm* _Tm, long* _Time) => _gmtime64_s(_Tm, _Time);
    internal static unsafe int ToLocalTmChecked(tm* _Tm, long* _Time) => _localtime64_s(_Tm, _Time);
    internal static unsafe long ToTimeTChecked(tm* _Tm) => _mktime64(_Tm);
    /// <summary>
    /// Both iterators must name the same non-null container (the int at offset 0), or the
    /// invalid-parameter handler runs. Equality then depends only on the element pointers at offset
    /// 4.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsEqualIterator(std.ContainerIterator* iterator, std.ContainerIterator* _Right) {
        if ((uint)(*(int*)iterator) == 0U || (int)*(uint*)iterator != *(int*)_Right)
            _invalid_parameter_noinfo();
        if (*(int*)((nint)iterator + 4) == *(int*)((nint)_Right + 4))
            return true;
        else
            return false;
    }
    /// <summary>
    /// Negation of IsEqualIterator, with the same container precondition.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsNotEqualIterator(std.ContainerIterator* iterator, std.ContainerIterator* _Right) {
        if ((uint)(*(int*)iterator) == 0U || (int)*(uint*)iterator != *(int*)_Right)
            _invalid_parameter_noinfo();
        if (*(int*)((nint)iterator + 4) == *(int*)((nint)_Right + 4))
            return false;
        else
            return true;
    }
    /// <summary>
    /// Const-iterator form with the same precondition and result.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsNotEqualIterator(std.ConstContainerIterator* iterator, std.ConstContainerIterator* _Right) {
        if ((uint)(*(int*)iterator) == 0U || (int)*(uint*)iterator != *(int*)_Right)
            _invalid_parameter_noinfo();
        if (*(int*)((nint)iterator + 4) == *(int*)((nint)_Right + 4))
            return false;
        else
            return true;
    }
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsEqualIterator(std.ConstContainerIterator* iterator, std.ConstContainerIterator* _Right) {
        if ((uint)(*(int*)iterator) == 0U || (int)*(uint*)iterator != *(int*)_Right)
            _invalid_parameter_noinfo();
        if (*(int*)((nint)iterator + 4) == *(int*)((nint)_Right + 4))
            return true;
        else
            return false;
    }
    /// <summary>
    /// Reads the character pointer at offset 4 with no range check.
    /// </summary>
    internal static unsafe sbyte* GetCharPointer(std.CharIterator* _It) => (sbyte*)*(int*)((nint)_It + 4);
    internal static unsafe std.random_access_iterator_tag* GetIteratorTag(std.random_access_iterator_tag* tag, std.CharIterator* first, std.CharIterator* last) => tag;
    /// <summary>
    /// Moves the iterator by _Off characters through the base advance routine and returns it for
    /// chaining.
    /// </summary>
    internal static unsafe std.CharIterator* AdvanceIterator(std.CharIterator* iterator, int _Off) {
        AdvanceCharIteratorBase((std.CharIteratorBase*)iterator, _Off);
        return iterator;
    }
    internal static unsafe sbyte* GetCheckedCharPointer(std.CharIterator* _It, std._Different_checked_iterator_base_type_tag tag) => (sbyte*)*(int*)((nint)_It + 4);
    internal static unsafe sbyte* GetCharPointerCurrent(std.CharIterator* iterator) => (sbyte*)*(int*)((nint)iterator + 4);
    internal static unsafe sbyte* strchr(sbyte* _Str, int _Ch) => FindCharacter(_Str, _Ch);
    /// <summary>
    /// VectorRange form of CreateBeginIterator, with the same layout and first &lt;= last check.
    /// </summary>
    internal static unsafe std.VectorRange* CreateBeginIterator(std.OcspTable* table, std.VectorRange* range) {
        OCSPUrlTable* _Ptr;
        _Ptr = (OCSPUrlTable*)*(int*)((nint)table + 4);
        *(int*)range = 0;
        if ((nuint)(nint)_Ptr > (uint)(*(int*)((nint)table + 8)))
            _invalid_parameter_noinfo();
        *(int*)range = (int)table;
        *(int*)((nint)range + 4) = (int)_Ptr;
        return range;
    }
    /// <summary>
    /// VectorRange form of CreateEndIterator, with the same check.
    /// </summary>
    internal static unsafe std.VectorRange* CreateEndIterator(std.OcspTable* table, std.VectorRange* range) {
        OCSPUrlTable* _Ptr;
        _Ptr = (OCSPUrlTable*)*(int*)((nint)table + 8);
        *(int*)range = 0;
        if ((uint)(*(int*)((nint)table + 4)) > (nuint)(nint)_Ptr)
            _invalid_parameter_noinfo();
        *(int*)range = (int)table;
        *(int*)((nint)range + 4) = (int)_Ptr;
        return range;
    }
    /// <summary>
    /// Empty when there is no storage, or when last minus first covers less than one 56-byte
    /// element, which for a consistent table means the two are equal.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsEmpty(std.OcspTable* table) {
        return ((uint)(*(int*)((nint)table + 4)) == 0U || ((*(int*)((nint)table + 8) - (int)(uint)(*(int*)((nint)table + 4))) / 56) == 0) ? true : false;
    }
    /// <summary>
    /// Zeroes both the container and element slots, unlike ClearState and ResetIterator, which
    /// clear only the first.
    /// </summary>
    internal static unsafe std.VectorRange* ResetRange(std.VectorRange* range) {
        *(int*)range = 0;
        *(int*)((nint)range + 4) = 0;
        return range;
    }
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsNotEqualIterator(std.VectorIterator* iterator, std.VectorIterator* _Right) {
        if ((uint)(*(int*)iterator) == 0U || (int)*(uint*)iterator != *(int*)_Right)
            _invalid_parameter_noinfo();
        if (*(int*)((nint)iterator + 4) == *(int*)((nint)_Right + 4))
            return false;
        else
            return true;
    }
    /// <summary>
    /// Measures to end (offset 12) rather than last, so the result is never below GetVectorSize.
    /// With first 4096 and end 4264 it yields 3.
    /// </summary>
    internal static unsafe uint GetCapacity(std.OcspTable* table) {
        uint _First;
        _First = (uint)(*(int*)((nint)table + 4));
        return _First == 0U ? 0U : (uint)((*(int*)((nint)table + 12) - (int)_First) / 56);
    }
    /// <summary>
    /// VectorRange twin of CreateIteratorAt with the same bounds rule.
    /// </summary>
    internal static unsafe std.VectorRange* CreateIteratorAt(std.VectorRange* range, OCSPUrlTable* _Ptr, std._Container_base* _Pvector) {
        *(int*)range = 0;
        if (_Pvector == null || (uint)(*(int*)((nint)_Pvector + 4)) > (nuint)(nint)_Ptr || (nuint)(nint)_Ptr > (uint)(*(int*)((nint)_Pvector + 8)))
            _invalid_parameter_noinfo();
        *(int*)range = (int)_Pvector;
        *(int*)((nint)range + 4) = (int)_Ptr;
        return range;
    }
    internal static unsafe std.VectorIterator* ClearIterator(std.VectorIterator* iterator) {
        *(int*)iterator = 0;
        *(int*)((nint)iterator + 4) = 0;
        return iterator;
    }
    /// <summary>
    /// Same container precondition; true when both element pointers match.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsEqualIterator(std.VectorIterator* iterator, std.VectorIterator* _Right) {
        if ((uint)(*(int*)iterator) == 0U || (int)*(uint*)iterator != *(int*)_Right)
            _invalid_parameter_noinfo();
        return *(int*)((nint)iterator + 4) != *(int*)((nint)_Right + 4) ? false : true;
    }
    /// <summary>
    /// Signed element distance (range - right) / 56 after the same-container check. 4320 against
    /// 4096 gives 4, and swapping the two gives -4.
    /// </summary>
    internal static unsafe int GetDistance(std.VectorRange* range, std.VectorIterator* _Right) {
        if ((uint)(*(int*)range) == 0U || (int)*(uint*)range != *(int*)_Right)
            _invalid_parameter_noinfo();
        return (*(int*)((nint)range + 4) - *(int*)((nint)_Right + 4)) / 56;
    }
    internal static unsafe int GetDistance(std.VectorIterator* iterator, std.VectorIterator* _Right) {
        if ((uint)(*(int*)iterator) == 0U || (int)*(uint*)iterator != *(int*)_Right)
            _invalid_parameter_noinfo();
        return (*(int*)((nint)iterator + 4) - *(int*)((nint)_Right + 4)) / 56;
    }
    /// <summary>
    /// Assigns rather than constructs, so every destination slot must already hold a live element.
    /// The result is dest plus the source length: two elements (112 bytes) copied to 8192 return
    /// 8304. Walking upward lets a range move toward lower addresses within one buffer, because
    /// each source is read before any later write can reach it.
    /// </summary>
    internal static unsafe OCSPUrlTable* CopyRangeForward(OCSPUrlTable* _First, OCSPUrlTable* _Last, OCSPUrlTable* _Dest) {
        OCSPUrlTable* First;
        uint _Off;
        OCSPUrlTable* result = (OCSPUrlTable*)(((nint)_Last - (nint)_First) / 56 * 56 + (nint)_Dest);
        First = _First;
        if ((long)_First != (long)_Last) {
            _Off = (uint)((int)_Dest - (nint)_First);
            do {
                AssignOcspUrlTable((OCSPUrlTable*)(_Off + (uint)First), First);
                First = (OCSPUrlTable*)((uint)First + 56U);
            }
            while ((long)First != (long)_Last);
        }
        return result;
    }
    /// <summary>
    /// Assigns the one value to every element of the range; an empty range does nothing.
    /// </summary>
    internal static unsafe void FillRange(OCSPUrlTable* _First, OCSPUrlTable* _Last, OCSPUrlTable* _Val) {
        OCSPUrlTable* First = _First;
        if ((long)_First == (long)_Last)
            return;
        do {
            AssignOcspUrlTable(First, _Val);
            First = (OCSPUrlTable*)((uint)First + 56U);
        }
        while ((long)First != (long)_Last);
    }
    /// <summary>
    /// Works top-down, writing each element as far below dest as it sits below last, and returns
    /// dest minus the length. Example: first 4096, last 4208, dest 4264. The element at 4152 goes
    /// to 4208 before 4152 is overwritten by the one at 4096, so a range can shift toward higher
    /// addresses inside one buffer.
    /// </summary>
    internal static unsafe OCSPUrlTable* CopyRangeBackward(OCSPUrlTable* _First, OCSPUrlTable* _Last, OCSPUrlTable* _Dest) {
        OCSPUrlTable* _Last1;
        uint _Off;
        OCSPUrlTable* result = (OCSPUrlTable*)((nint)_Dest - ((nint)_Last - (nint)_First) / 56 * 56);
        _Last1 = _Last;
        if ((long)_First != (long)_Last) {
            _Off = (uint)((int)_Dest - (nint)_Last);
            do {
                _Last1 = (OCSPUrlTable*)((uint)_Last1 - 56U);
                AssignOcspUrlTable((OCSPUrlTable*)(_Off + (uint)_Last1), _Last1);
            }
            while ((long)_Last1 != (long)_First);
        }
        return result;
    }
    /// <summary>
    /// Reads the element pointer stored in the slot _It points to.
    /// </summary>
    internal static unsafe OCSPUrlTable* GetIteratorPointer(OCSPUrlTable** _It) => (OCSPUrlTable*)*(int*)_It;
    internal static unsafe std.random_access_iterator_tag* GetIteratorTag(std.random_access_iterator_tag* tag, OCSPUrlTable** first, OCSPUrlTable** last) => tag;
    /// <summary>
    /// Tag-dispatched copy with the same order and result as the plain CopyRangeForward.
    /// </summary>
    internal static unsafe OCSPUrlTable* CopyRangeForward(OCSPUrlTable* _First, OCSPUrlTable* _Last, OCSPUrlTable* _Dest, std.random_access_iterator_tag category, std._Nonscalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag checkedTag) {
        OCSPUrlTable* First;
        uint _Off;
        OCSPUrlTable* result = (OCSPUrlTable*)(((nint)_Last - (nint)_First) / 56 * 56 + (nint)_Dest);
        First = _First;
        if ((long)_First != (long)_Last) {
            _Off = (uint)((int)_Dest - (nint)_First);
            do {
                AssignOcspUrlTable((OCSPUrlTable*)(_Off + (uint)First), First);
                First = (OCSPUrlTable*)((uint)First + 56U);
            }
            while ((long)First != (long)_Last);
        }
        return result;
    }
    /// <summary>
    /// Same fill as FillRange, advancing the parameter itself.
    /// </summary>
    internal static unsafe void FillRange2(OCSPUrlTable* _First, OCSPUrlTable* _Last, OCSPUrlTable* _Val) {
        if ((long)_First == (long)_Last)
            return;
        do {
            AssignOcspUrlTable(_First, _Val);
            _First = (OCSPUrlTable*)((uint)_First + 56U);
        }
        while ((long)_First != (long)_Last);
    }
    internal static unsafe std._Undefined_move_tag GetMoveTag(OCSPUrlTable** pointer) => default;
    /// <summary>
    /// Same backward copy as CopyRangeBackward; the tags only pick the overload.
    /// </summary>
    internal static unsafe OCSPUrlTable* CopyRangeBackward(OCSPUrlTable* _First, OCSPUrlTable* _Last, OCSPUrlTable* _Dest, std.random_access_iterator_tag _First_dest_cat, std._Undefined_move_tag moveTag, std._Range_checked_iterator_tag checkedTag) {
        OCSPUrlTable* _Last1;
        uint _Off;
        OCSPUrlTable* result = (OCSPUrlTable*)((nint)_Dest - ((nint)_Last - (nint)_First) / 56 * 56);
        _Last1 = _Last;
        if ((long)_First != (long)_Last) {
            _Off = (uint)((int)_Dest - (nint)_Last);
            do {
                _Last1 = (OCSPUrlTable*)((uint)_Last1 - 56U);
                AssignOcspUrlTable((OCSPUrlTable*)(_Off + (uint)_Last1), _Last1);
            }
            while ((long)_Last1 != (long)_First);
        }
        return result;
    }
    internal static unsafe OCSPUrlTable* GetIteratorPointer(OCSPUrlTable** _It, std._Unchanged_checked_iterator_base_type_tag tag) => (OCSPUrlTable*)*(int*)_It;
    /// <summary>
    /// Forward copy that steps both pointers and returns the position just past the last
    /// destination written, or dest unchanged for an empty range.
    /// </summary>
    internal static unsafe OCSPUrlTable* CopyRangeForwardChecked(OCSPUrlTable* _First, OCSPUrlTable* _Last, OCSPUrlTable* _Dest, std.forward_iterator_tag category, std._Nonscalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag checkedTag) {
        if ((long)_First == (long)_Last)
            return _Dest;
        do {
            AssignOcspUrlTable(_Dest, _First);
            _Dest = (OCSPUrlTable*)((uint)_Dest + 56U);
            _First = (OCSPUrlTable*)((uint)_First + 56U);
        }
        while ((long)_First != (long)_Last);
        return _Dest;
    }
    internal static unsafe OCSPUrlTable* CopyRangeBackward(OCSPUrlTable* _First, OCSPUrlTable* _Last, OCSPUrlTable* _Dest, std.random_access_iterator_tag category, std._Nonscalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag checkedTag) {
        OCSPUrlTable* _Last1;
        uint _Off;
        OCSPUrlTable* result = (OCSPUrlTable*)((nint)_Dest - ((nint)_Last - (nint)_First) / 56 * 56);
        _Last1 = _Last;
        if ((long)_First != (long)_Last) {
            _Off = (uint)((int)_Dest - (nint)_Last);
            do {
                _Last1 = (OCSPUrlTable*)((uint)_Last1 - 56U);
                AssignOcspUrlTable((OCSPUrlTable*)(_Off + (uint)_Last1), _Last1);
            }
            while ((long)_Last1 != (long)_First);
        }
        return result;
    }
    /// <summary>
    /// Steps both pointers down before each assignment and returns the lowest destination written,
    /// which is dest minus the length.
    /// </summary>
    internal static unsafe OCSPUrlTable* CopyRangeBackwardChecked(OCSPUrlTable* _First, OCSPUrlTable* _Last, OCSPUrlTable* _Dest, std.forward_iterator_tag category, std._Nonscalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag checkedTag) {
        if ((long)_First == (long)_Last)
            return _Dest;
        do {
            _Last = (OCSPUrlTable*)((uint)_Last - 56U);
            _Dest = (OCSPUrlTable*)((uint)_Dest - 56U);
            AssignOcspUrlTable(_Dest, _Last);
        }
        while ((long)_Last != (long)_First);
        return _Dest;
    }
    internal static unsafe int ToUtcTmSafe(tm* _Tm, long* _Time) => _gmtime64_s(_Tm, _Time);
    internal static unsafe int ToLocalTmSafe(tm* _Tm, long* _Time) => _localtime64_s(_Tm, _Time);
    internal static unsafe long ToTimeTSafe(tm* _Tm) => _mktime64(_Tm);
    /// <summary>
    /// Shared when the reference count at offset 12 of the string data header exceeds 1.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsShared(ATL.CStringData* data) => *(int*)((nint)data + 12) <= 1 ? false : true;
    /// <summary>
    /// The buffer object's first int is the character pointer.
    /// </summary>
    internal static unsafe sbyte* GetBuffer(ATL.CStringBuffer* buffer) => (sbyte*)*(int*)buffer;
    /// <summary>
    /// The header sits 16 bytes before the characters: length at +4, allocated length at +8,
    /// reference count at +12. ((1 - refs) | (alloc - min)) is negative when refs &gt; 1 or alloc
    /// &lt; min, so one test decides whether to grow. Example: refs 1, alloc 10, min 20 gives 0 |
    /// -10, so it grows. The pointer is re-read after growing.
    /// </summary>
    internal static unsafe sbyte* EnsureCapacity(ATL.CStringBuffer* buffer, int nMinBufferLength) {
        nint data = *(int*)buffer - 16;
        if (((1 - *(int*)((nint)data + 12)) | (*(int*)((nint)data + 8) - nMinBufferLength)) < 0)
            GrowBuffer(buffer, nMinBufferLength);
        return (sbyte*)*(int*)buffer;
    }
    /// <summary>
    /// Same test as EnsureCapacity, with a required length in place of a minimum buffer size.
    /// </summary>
    internal static unsafe sbyte* EnsureLength(ATL.CStringBuffer* buffer, int nLength) {
        nint data = *(int*)buffer - 16;
        if (((1 - *(int*)((nint)data + 12)) | (*(int*)((nint)data + 8) - nLength)) < 0)
            GrowBuffer(buffer, nLength);
        return (sbyte*)*(int*)buffer;
    }
    /// <summary>
    /// The request is never taken below the current length. A shared buffer is forked at that
    /// length. An unshared one returns if already large enough; otherwise it doubles up to 1024 and
    /// adds 1024 beyond that, taking nLength if still short. Examples: alloc 100 needing 150
    /// becomes 200, 2000 needing 2100 becomes 3024, 100 needing 500 becomes 500.
    /// </summary>
    internal static unsafe void GrowBuffer(ATL.CStringBuffer* buffer, int nLength) {
        int newLength;
        nint data = *(int*)buffer - 16;
        int currentLength = *(int*)((nint)data + 4);
        if (currentLength > nLength)
            nLength = currentLength;
        if (*(int*)((nint)data + 12) > 1)
            ForkBuffer(buffer, nLength);
        else {
            int allocLength = *(int*)((nint)data + 8);
            if (allocLength >= nLength)
                return;
            newLength = allocLength;
            if (newLength > 1024) {
                newLength = newLength + 1024;
            }
            else
                newLength = newLength << 1;
            if (newLength < nLength)
                newLength = nLength;
            ReallocateBuffer(buffer, newLength);
        }
    }
    /// <summary>
    /// Same destroy-then-optionally-free pattern, keyed on bit 0 of flags.
    /// </summary>
    internal static unsafe void* DestroyWithFlag(std.CertificateList* list, uint flags) {
        DestructCertificateList(list);
        if ((flags & 1U) > 0U)
            delete((void*)list);
        return (void*)list;
    }
    /// <summary>
    /// Zeroes both ints of the pair.
    /// </summary>
    internal static unsafe std.PairRecord* ClearPair(std.PairRecord* pair) {
        *(int*)pair = 0;
        *(int*)((nint)pair + 4) = 0;
        return pair;
    }
    internal static unsafe std.RecordHolder* ClearRecord(std.RecordHolder* holder) {
        *(int*)holder = 0;
        return holder;
    }
    internal static unsafe int ToUtcTmBuffered(tm* _Tm, long* _Time) => _gmtime64_s(_Tm, _Time);
    internal static unsafe int ToLocalTmBuffered(tm* _Tm, long* _Time) => _localtime64_s(_Tm, _Time);
    internal static unsafe long ToTimeTBuffered(tm* _Tm) => _mktime64(_Tm);
    /// <summary>
    /// Stores the OLE Automation date from DateTime.ToOADate and status 0, which TryGetSystemTime
    /// accepts as valid.
    /// </summary>
    internal static unsafe ATL.COleDateTime* DateTime2ODT(ATL.COleDateTime* dateTime, System.DateTime dt) {
        *(double*)dateTime = dt.ToOADate();
        *(int*)((nint)dateTime + 8) = 0;
        return dateTime;
    }
}
