/*
 * Wraps natively allocated PKI objects in managed classes that hold raw pointers: certificates,
 * private keys, receiver lists, client and server sessions, iterators for hashing, signing,
 * encrypting and enveloping, a time stamp and a user context of validation settings. Constructors
 * that allocate take raw memory from Allocator.@new and run the native Construct on it. If
 * Construct throws, they hand the raw block back through Allocator.delete and rethrow. Dispose()
 * calls Dispose(true) and then GC.SuppressFinalize. In each Dispose(bool) written out here, native
 * release runs only when disposing is true. CPrivateKey links into the other types: its raw key
 * and user pointers are passed on to CHashIterator.Begin and CSignIterator.Begin, and GetOwner
 * turns its user certificate into a new CCertificate.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
namespace PelleNia
{
    public partial class CCertificate : IDisposable
    {
        /// <summary>
        /// These text fields are read back unchanged by GetIssuer, GetSubject, GetCommonName and
        /// GetSubjectInfo. Neither constructor assigns them, so after the parameterless constructor
        /// alone every getter returns null.
        /// </summary>
        internal string m_Issuer;
        internal string m_Subject;
        internal string m_CommonName;
        internal string m_Country;
        internal string m_State;
        internal string m_Locality;
        internal string m_OrgName;
        internal string m_OrgUnitName;
        internal string m_Title;
        internal string m_Surname;
        internal string m_GivenName;
        internal string m_Address;
        internal string m_eMailAddress;
        internal string m_dnsName;
        internal string m_phone;
        internal string m_SpecialCode;
        internal string m_drfoCode;
        internal double m_CertBegin;
        internal double m_CertEnd;
        internal double m_KeyBegin;
        internal double m_KeyEnd;
        /// <summary>
        /// Both constructors set this to false.
        /// </summary>
        internal Boolean m_bIsCert;
        //
        internal unsafe PKIInteger* m_SN;
        //
        internal unsafe X509Certificate* m_pExtCert;

         // Create from internal X509certificate
        internal unsafe CCertificate(X509Certificate* rCert)
        {
            // Both constructors start with no external certificate attached; m_pExtCert is a null
            // pointer until other code sets it.
            m_bIsCert = false;
            m_pExtCert = (X509Certificate*)0;
            //
            PKIInteger* serialNumber = (PKIInteger*)Allocator.@new(24);
            // Allocator.@new gives raw memory and Construct builds the serial number in place. If
            // Construct throws, the catch frees the raw block and rethrows, so the failed object
            // does not keep the memory.
            try
            {
                // When allocation returns null, m_SN is simply left null and no exception is
                // raised here. Code that reads the serial number has to allow for that.
                m_SN = (serialNumber != null) ? PKIInteger.Construct(serialNumber) : null;
            }
            catch (Exception)
            {
                // Only the raw block is freed here. Construct threw, so no destroy step runs on a
                // half-built object.
                Allocator.delete(serialNumber);
                throw;
            }
            //
            LoadFromPKICert(rCert);
       }
        
        // Create empty certificate for future purposes
        public unsafe CCertificate()
        {
            // Same setup as the pointer constructor minus the load step. GetOwner uses this empty
            // holder and then loads a certificate into it.
            m_bIsCert = false;
            m_pExtCert = (X509Certificate*)0;
            //
            PKIInteger* serialNumber = (PKIInteger*)Allocator.@new(24);
            try
            {
                m_SN = (serialNumber != null) ? PKIInteger.Construct(serialNumber) : null;
            }
            catch (Exception)
            {
                Allocator.delete(serialNumber);
                throw;
            }
            //
        }

        /// <summary>
        /// Returns the stored reference, which is null if nothing has loaded the certificate.
        /// </summary>
        public string GetIssuer()
        {
            return this.m_Issuer;
        }

        public string GetSubject()
        {
            return this.m_Subject;
        }

        public string GetCommonName()
        {
            return this.m_CommonName;
        }

        /// <summary>
        /// Copies all fifteen subject fields out in one call. Each out value is the current field
        /// value, and any field never set comes out null.
        /// </summary>
        public void GetSubjectInfo([Out] out string commonName, [Out] out string country, [Out] out string state,
                                    [Out] out string locality, [Out] out string orgName, [Out] out string orgUnitName,
                                    [Out] out string title, [Out] out string surname, [Out] out string givenName,
                                    [Out] out string address, [Out] out string eMailAddress, [Out] out string dnsName,
                                    [Out] out string phone, [Out] out string specialCode, [Out] out string drfoCode)
        {
            commonName = this.m_CommonName;
            country = this.m_Country;
            state = this.m_State;
            locality = this.m_Locality;
            orgName = this.m_OrgName;
            orgUnitName = this.m_OrgUnitName;
            title = this.m_Title;
            surname = this.m_Surname;
            givenName = this.m_GivenName;
            address = this.m_Address;
            eMailAddress = this.m_eMailAddress;
            dnsName = this.m_dnsName;
            phone = this.m_phone;
            specialCode = this.m_SpecialCode;
            drfoCode = this.m_drfoCode;
        }

        /// <summary>
        /// With disposing false nothing is released here; native cleanup happens only on the
        /// explicit Dispose path.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                ReleaseNative();
            }
        }
        /// <summary>
        /// Runs the disposing path and then tells the garbage collector not to call a finalizer for
        /// this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public partial class CPrivateKey : IDisposable
    {
        //  Internal copy
        private unsafe IITPrivateKey* m_keyPrivate;
        /// <summary>
        /// GetPkiUser returns this pointer as-is, and CSignIterator.Begin dereferences it. GetOwner
        /// reads the user's certificate through it, so it must point at a live user before either
        /// is called.
        /// </summary>
        private unsafe PKIUser* m_user;

        /// <summary>
        /// Each call builds a separate new CCertificate from the user's certificate pointer, with
        /// its own native serial-number allocation. The caller owns the result and should dispose
        /// it.
        /// </summary>
        public unsafe CCertificate GetOwner()
        {
            CCertificate ownerCert = new CCertificate();
            X509Certificate* ownerX509 = m_user->GetCert();
            ownerCert.LoadFromPKICert(ownerX509);
            return ownerCert;
        }

        public unsafe PKIUser* GetPkiUser()
        {
            return m_user;
        }

        /// <summary>
        /// Returned raw, with no copy. CHashIterator.Begin passes this pointer straight to the
        /// native hash iterator.
        /// </summary>
        public unsafe IITPrivateKey* GetPrivateKey()
        {
            return this.m_keyPrivate;
        }

        /// <summary>
        /// Native release runs only when disposing is true.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                ReleaseNative();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }


    //CReceivers
    public class CReceivers : IDisposable
    {
        /// <summary>
        /// Public raw pointer to the native certificate list. It is set once in the constructor and
        /// nulled by Dispose(true), so outside code must check it against null after disposal.
        /// </summary>
        public unsafe CertificateList* m_arrCerts;
        public unsafe CReceivers()
        {
            // If allocation yields null, certList stays null and the field is stored as null.
            // ReleaseNative and Dispose both check for that case.
            CertificateList* certList = (CertificateList*)Allocator.@new(16);
            try
            {
                certList = (certList != null) ? CertificateList.Construct(certList) : null;
            }
            catch (Exception)
            {
                // When Construct throws, the assignment to certList never happens. certList
                // therefore still holds the raw block, and that block is what gets freed.
                Allocator.delete((void*)certList);
                throw;
            }
            m_arrCerts = certList;
            //
        }

        /// <summary>
        /// Destroys the list's contents before returning its memory. Destroy works on the live
        /// block, so it must come before delete.
        /// </summary>
        private unsafe void ReleaseNative()
        {
            CertificateList* ptr = this.m_arrCerts;
            if (ptr != null)
            {
                CertificateList.Destroy(ptr);
                Allocator.delete((void*)ptr);
            }
        }

        /// <summary>
        /// Same teardown as ReleaseNative, but it also nulls the field. A second Dispose call
        /// therefore finds null and skips both steps.
        /// </summary>
        protected unsafe virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                CertificateList* ptr = this.m_arrCerts;
                if (ptr != null)
                {
                    CertificateList.Destroy(ptr);
                    Allocator.delete((void*)ptr);
                    this.m_arrCerts = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public partial class CKeyCarriers : IDisposable
    {
        protected unsafe nki.INKIManager* m_pNKIManager;
        protected unsafe PKIUser* m_pkiUser;
        
        /// <summary>
        /// Runs the disposing path and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    //
    // CCertStorage
    //
    public class CCertStorage
    {
        /// <summary>
        /// The parameterless constructor leaves the filter state at its language defaults: false,
        /// and the zero value of each enum.
        /// </summary>
        private Boolean m_filtered;
        private SubjectType m_subjecttype;
        private SubjSubType m_subjsubtype;

        public CCertStorage()
        {
        }
    }

    /// <summary>
    /// Shared base for client and server sessions; each subclass must supply EncryptData and
    /// DecryptData over whole byte arrays. The constructor is internal, so only code in this
    /// assembly can derive from it.
    /// </summary>
    public abstract class CSession
    {
        // internal variables
        internal bool m_bIsServer;

        public abstract byte[] EncryptData([In] byte[] toEncrypt);

        public abstract byte[] DecryptData([In] byte[] toDecrypt);

        // internal members
        internal CSession()
        {
            // Every session starts as non-server. A subclass has to set this flag to mark the
            // server side.
            m_bIsServer = false;
        }
    }

    //CServerSession
    public partial class CServerSession : CSession, IDisposable
    {
        // internal variables
        internal unsafe IBaseServerSession* m_pSessionServer;
        internal bool m_bStep1IsDone;
        internal uint m_ExpireTime;
        internal uint m_ExpiresAt;
        internal unsafe X509Certificate* m_RemoteCert;

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsInitialized()
        {
            // Readiness comes from the native session. A missing session pointer is treated as an
            // error, not as a false result.
            bool result = false;
            if (m_pSessionServer == (IBaseServerSession*)0)
                throw new OblaNoException(OblaNoErrorCode.NotInitialized);

            IBaseServerSession* pSessionServer = this.m_pSessionServer;
            // Views the server session as a Session and returns that native object's own answer.
            result = ((Session*)pSessionServer)->IsInitialized();
            return result;
            
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                ReleaseNative();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);    
        }
    }

    // CClientSession
    public partial class CClientSession : CSession, IDisposable
    {
        // internal varibles
        internal unsafe ClientSession* m_sessionClient;
        internal bool m_bStep1IsDone;
        internal uint m_ExpireTime;
        internal uint m_ExpiresAt;
        internal unsafe X509Certificate* m_RemoteCert;

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsInitialized()
        {
            // Calls IsInitialized on the client session viewed as a Session. There is no null
            // check first, so m_sessionClient must already be set when this runs.
            bool result = ((Session*)this.m_sessionClient)->IsInitialized();
            return result;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                ReleaseNative();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    //CHashIterator
    public partial class CHashIterator : IDisposable
    {
        private unsafe HashDataIt* m_HashIter;


        /// <summary>
        /// A null key throws ArgumentNullException. Otherwise the native hash iterator begins with
        /// the key's raw private key pointer, so m_HashIter must already point at a live iterator.
        /// </summary>
        public unsafe void Begin([In] CPrivateKey privateKey)
        {
            if (privateKey == null)
            {
                throw new ArgumentNullException("privateKey");
            }
            HashDataIt* hashIter = this.m_HashIter;
            IITPrivateKey* nativeKey = privateKey.GetPrivateKey();
            hashIter->Begin(nativeKey);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);           
        }
    }

    /// <summary>
    /// Owns a natively allocated time buffer plus an availability flag. IsStampAvailable reports
    /// the flag, and Reset clears it without touching the buffer.
    /// </summary>
    public class CTimeStamp : IDisposable
    {
        // internal data
        private unsafe _SYSTEMTIME* m_stTime;
        private Boolean m_bIsAvailable;
        
        public unsafe CTimeStamp()
        {
            // A new stamp is unavailable until other code fills the buffer and sets the flag.
            m_bIsAvailable = false;

            // Raw allocation with no Construct step, and nothing here fills the buffer. Only read
            // it while IsStampAvailable returns true.
            m_stTime = (_SYSTEMTIME*)Allocator.@new(16);
        }

        private unsafe void ReleaseNative()
        {
            Allocator.delete((void*)this.m_stTime);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean IsStampAvailable()
        {
            return this.m_bIsAvailable;
        }

        /// <summary>
        /// Clears only the flag. The stored time stays in the buffer, but IsStampAvailable now
        /// reports false.
        /// </summary>
        public void Reset()
        {
            m_bIsAvailable = false;
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                // Frees the time buffer and nulls the pointer when disposing.
                Allocator.delete((void*)this.m_stTime);
                this.m_stTime = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }//Class CTimeStamp

    public partial class CVerifyIterator : IDisposable
    {
        // internal data
        private unsafe VerifyDataIt* m_VDataIt;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    } // Class CVerifyIterator

    // CSignIterator

    public partial class CSignIterator : IDisposable
    {
        // Data
        private unsafe SignDataIt* m_SDataIt;

        // Method
        public unsafe void Begin([In] CPrivateKey privateKey)
        {
            // Checks run in two steps before the native iterator starts. A null managed key throws
            // ArgumentNullException, and a key whose native user reports not valid throws
            // OblaNoException with InvalidArgs.
            if (privateKey == null)
            {
                throw new ArgumentNullException("privateKey");
            }
            // The raw user pointer is dereferenced at once, so the key must hold a non-null user.
            PKIUser* pkiUser = privateKey.GetPkiUser();
            bool bValue = pkiUser->IsValid();
            if (!bValue)
            {
                throw new OblaNoException(OblaNoErrorCode.InvalidArgs);
            }

            // Begins signing with the validated native user.
            this.m_SDataIt->Begin(pkiUser);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    } // Class CSignIterator

    public class CPKIContext : IDisposable
    {
        internal unsafe CUserContext* m_context;
        public unsafe CPKIContext()
        {
            // Same allocate-then-construct pattern as the other wrappers. A null allocation leaves
            // m_context null, and every property below dereferences it without a check.
            CUserContext* context = (CUserContext*)Allocator.@new(276);
            try
            {
                context = (context != null) ? CUserContext.Construct(context) : null;
            }
            catch (Exception)
            {
                // Construct threw, so only the raw block is released.
                Allocator.delete(context);
                throw;
            }
            this.m_context = context;
        }

        /// <summary>
        /// Calls the context's own Destroy before returning its memory, which keeps the
        /// destroy-then-delete order.
        /// </summary>
        private unsafe void ReleaseNative()
        {
            CUserContext* context = this.m_context;
            if (context != null)
            {
                context->Destroy();
                Allocator.delete((void*)context);
            }
        }

        // Control methods
        public unsafe bool ProxyUseFlag
        {
            // U1 marshalling makes the bool cross interop as a single byte. The same attribute
            // pair is repeated on every flag property below.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Every flag property reads and writes its context field directly, so a change
                // takes effect on the shared native context at once.
                return this.m_context->use;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->use = (value);
            }
        }

        /// <summary>
        /// Read-only here. Each get copies the native ANSI text into a new managed string, so
        /// changing the returned string does not touch the context.
        /// </summary>
        public unsafe string ProxyUser
        {
            get
            {
                checked
                {
                    return Marshal.PtrToStringAnsi(new IntPtr((void*)this.m_context->ProxyUser.c_str()));
                }
            }
        }

        public unsafe string ProxyPswd
        {
            get
            {
                checked
                {
                    return Marshal.PtrToStringAnsi(new IntPtr((void*)this.m_context->ProxyPswd.c_str()));
                }
            }
        }

        public unsafe string ProxyAddr
        {
            get
            {
                checked
                {
                    return Marshal.PtrToStringAnsi(new IntPtr((void*)this.m_context->ProxyAddr.c_str()));
                }
            }
        }

        /// <summary>
        /// The ushort type limits the port to 0 through 65535, and the setter stores it with no
        /// further validation.
        /// </summary>
        public unsafe ushort ProxyPort
        {
            get
            {
                return this.m_context->port;
            }
            set
            {
                this.m_context->port = value;
            }
        }

        public unsafe string PathToStore
        {
            get
            {
                checked
                {
                    return Marshal.PtrToStringAnsi(new IntPtr((void*)this.m_context->pathToStore.c_str()));
                }
            }
        }

        public unsafe Boolean AutoRefreshFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->autoRefresh;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->autoRefresh = (value);
            }
        }

        /// <summary>
        /// Like the other flags, this passes straight through to the context with no cross-checks
        /// against related flags.
        /// </summary>
        public unsafe bool CheckCRLsFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->checkCRLs;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->checkCRLs = (value);
            }
        }

        public unsafe bool UseOnlyOwnCACRLsFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->useOnlyOwnCACRLs;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->useOnlyOwnCACRLs = (value);
            }
        }

        public unsafe bool UseOnlyFullCRLFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->useFullCRLOnly;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->useFullCRLOnly = (value);
            }
        }

        //New Flags

        public unsafe bool SaveDownloadedCertificatesFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->SaveDownloadedCertificates;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->SaveDownloadedCertificates = (value);
            }
        }

        public unsafe bool AutoDownloadCRLsFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->AutoDownloadCRLs;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->AutoDownloadCRLs = value;
            }
        }

        /// <summary>
        /// Copied fresh from the native context on every get, as with the other string properties.
        /// </summary>
        public unsafe string OCSPQuery
        {
            get
            {
                checked
                {
                    return Marshal.PtrToStringAnsi(new IntPtr((void*)this.m_context->OCSPQuery.c_str()));
                }
            }
        }

        public unsafe string TSPQuery
        {
            get
            {
                checked
                {
                    return Marshal.PtrToStringAnsi(new IntPtr((void*)this.m_context->TSPQuery.c_str()));
                }
            }
        }

        public unsafe bool UseOCSFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->UseOCSP;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->UseOCSP = value;
            }
        }

        public unsafe bool UseOCSBeforeCRLFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->UseOCSBeforeCRL;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->UseOCSBeforeCRL = value;
            }
        }

        public unsafe bool UseTSFlag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->UseTS;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->UseTS = value;
            }
        }

        /// <summary>
        /// Exposes the context's signed int as uint. In an unchecked context, negative stored
        /// values read back as large numbers, for example -1 reads as 4294967295.
        /// </summary>
        public unsafe uint CheckedStateExpirationPeriod
        {
            get
            {
                return (uint)this.m_context->stateExpirationPeriod;
            }
            set
            {
                // Stores the uint as int. In an unchecked context, values above 2147483647 wrap,
                // so 3000000000 is stored as -1294967296 and reads back as 3000000000.
                this.m_context->stateExpirationPeriod = (int)value;
            }
        }

        public unsafe bool OfflineMode
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->OfflineMode;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->OfflineMode = value;
            }
        }

        public unsafe bool UseOCSPWithCRLVerification
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->UseOCSPWithCRLVerification;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->UseOCSPWithCRLVerification = value;
            }
        }

        public unsafe bool SkipCertChainVerification
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->SkipCertChainVerification;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->SkipCertChainVerification = value;
            }
        }

        public unsafe bool CheckExpirationOnlyOnUserCert
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->CheckExpirationOnlyOnUserCert;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->CheckExpirationOnlyOnUserCert = value;
            }
        }

        public unsafe bool DownloadGzipedCRL
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->DownloadGzipedCRL;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->DownloadGzipedCRL = value;
            }
        }

        public unsafe string UserAgentName
        {
            get
            {
                checked
                {
                    return Marshal.PtrToStringAnsi(new IntPtr((void*)this.m_context->UserAgentName.c_str()));
                }
            }
        }

        public unsafe bool UseCRLNameFromPKID
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->UseCRLNameFromPKID;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->UseCRLNameFromPKID = value;
            }
        }

        public unsafe bool UseOnlyOCSPQueryStr
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->UseOnlyOCSPQueryStr;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->UseOnlyOCSPQueryStr = value;
            }
        }

        public unsafe bool UseOldFormPrivKey
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->UseOldFormPrivKey;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->UseOldFormPrivKey = value;
            }
        }

        public unsafe bool UseOldSignatureFormat
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->UseOldSignatureFormat;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->UseOldSignatureFormat = value;
            }
        }

        public unsafe bool UseOldEncrFormat
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_context->UseOldEncrFormat;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_context->UseOldEncrFormat = value;
            }
        }

        /// <summary>
        /// Clears the responder table only when both checks pass. m_ptPos must be non-zero, and the
        /// 32-bit difference mpPtrEnd minus m_ptPos, divided by 56 in integer division, must be
        /// non-zero.
        /// </summary>
        public unsafe void ClearOCSPTable()
        {
            {
                // Example: if m_ptPos is 0x1000 and mpPtrEnd is 0x1070, the difference 112 divided
                // by 56 gives 2, so DoClear runs. A difference of 40 gives 0, and the table is
                // left as it is.
                uint m_ptPos = (uint)m_context->m_ocspResponders.mpPtLast;
                if ((m_ptPos != 0 ) && ((int)(m_context->m_ocspResponders.mpPtrEnd) - (int)m_ptPos)/56 != 0)
                {
                    m_context->m_ocspResponders.DoClear();
                }
            }
        }//public unsafe void ClearOCSPTable()
        /// <summary>
        /// Destroys the context, frees it and nulls the field. A repeated Dispose therefore sees
        /// null and does nothing.
        /// </summary>
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                CUserContext* context = this.m_context;
                if (context != null)
                {
                    context->Destroy();
                    Allocator.delete((void*)context);
                    this.m_context = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }


    /// <summary>
    /// The constructor sets the container number to 0 and the full flag to 0.
    /// </summary>
    public class CCRLStorage
    {
        //  Internal members
        protected int m_iNumContainer;
        /// <summary>
        /// Stored as an int used as a boolean; the constructor sets 0 for false.
        /// </summary>
        protected int /*BOOL*/ m_bFull;// TRUE or FALSE
      
        public CCRLStorage()
        {
            m_iNumContainer = 0;
            m_bFull = 0; /*FALSE*/
        }
    }

    // CEncryptIterator
    public partial class CEncryptIterator : IDisposable
    {
        /// <summary>
        /// Raw pointer to the native session this iterator works with.
        /// </summary>
        internal unsafe Session* m_pSession;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    // CDecryptIterator
    public partial class CDecryptIterator : IDisposable
    {
        /// <summary>
        /// Raw pointer to the native session this iterator works with.
        /// </summary>
        internal unsafe Session* m_pSession;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }



    public partial class CEnvelopIterator : IDisposable
    {
        private unsafe Blob* m_EndBlob;
        private unsafe GOST28147* m_CryptCtx;
        /// <summary>
        /// Converts the stored end blob into a new managed byte array through Allocator.Blob2BA.
        /// Repeated calls read the same blob again.
        /// </summary>
        public unsafe byte[] End()
        {
            return Allocator.Blob2BA(m_EndBlob);
        }

        /// <summary>
        /// Native release runs only when disposing is true.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                ReleaseNative();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public partial class CDevelopIterator : IDisposable
    {
        private unsafe GOST28147* m_CryptCtx;
        public void End()
        {
        }

        /// <summary>
        /// Runs the disposing path and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
