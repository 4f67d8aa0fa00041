/*
 * Authenticates clients with a certificate challenge-response and keeps a static, process-wide
 * registry of open sessions keyed by the session id taken from
 * GenericContext<string>.Current.Value. Connect checks the client version, generates an 8-byte
 * random challenge and stores it under the caller's session id in
 * UsersOpenSession.PrepareSignatures. The client then calls UserAuthentication with the same
 * session id, and the server rebuilds the signed buffer (client random followed by that
 * challenge), verifies the signature with the certificate's public key, maps the certificate to an
 * employee and opens the session. Connect must therefore precede UserAuthentication within one
 * session, and every method here reads or changes the same static dictionaries in
 * UsersOpenSession.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using AppliedProtection;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.X509;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.DataAccess;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using UserIUtils.Types;
using System.Security.Cryptography;

namespace CYLEZO.BussinesService
{
    /// <summary>
    /// Implements the verification service contract: certificate login, version check, and session
    /// queries, closing and forced closing, all delegating storage to UsersOpenSession.
    /// </summary>
    [ErrorHandler(WriteErrorToWindowsLog = true)]
    public class VerificationBussinesService : BussinesService, IVerificationService
    {
        #region Interface implementation

        /// <summary>
        /// Returns the result of opening the session; every failed check (format, chain, missing
        /// challenge, bad signature, unknown or blocked user) throws instead of returning false.
        /// </summary>
        bool IVerificationService.UserAuthentication(byte[] certificate, byte[] bigRandom, byte[] dirSign, bool isLimitedMode)
        {
            // Limited mode skips all certificate and signature checks and opens a session for a
            // new EmployeeView with only its Name set.
            if (isLimitedMode)
                return OpenSessionForAuthorizedUser(new EmployeeView {Name = "Анонім"}, true);

            #region  Аутентификация сертификата

            string publicKeyId;
            X509Certificate x509Cert;
            try
            {                
                x509Cert = X509CertificateUtils.CreateCertificateByArray(certificate);


                // The subject key identifier string is the lookup key for the employee and, on
                // rebinding below, becomes the employee's stored IdKeyUsege.
                publicKeyId = X509CertificateUtils.GetSubjectKeyIdentifier(x509Cert).ToString();
            }
            catch (Exception e)
            {
                // Any parsing failure is rethrown as a format error, with the original exception
                // kept as inner.
                throw new Exception("Помилка формата сертифіката на НКІ (неможливо отримати ідентифікатор ключа)", e);
            }            

            // Проверяем цепочку сертификата
            VerifyCertificate(certificate, true, DateTime.Now);

            // Проверяем подпись сертификата            
            ISigner signatureVerifier = DSTUSignerUtilities.GetSigner(x509Cert.SigAlgOid);
            // false puts the signer in verification mode, using the public key from the presented
            // certificate.
            signatureVerifier.Init(false, x509Cert.GetPublicKey());
          
            // Must be the same session id under which Connect stored the challenge, otherwise the
            // lookup below fails.
            var userSessionId = GenericContext<string>.Current.Value;
            // подписанные данные отправляемые для авторизации данные
            
            byte[] prepareSign;
            // Without a prior Connect in this session there is no challenge to check the signature
            // against.
            if (!UsersOpenSession.PrepareSignatures.ContainsKey(userSessionId))
                throw new Exception("Не знайдено номер сесії, з якою прийшов запит на авторизацію");
            
            prepareSign = UsersOpenSession.PrepareSignatures[userSessionId];

            // Число для аутентификации закодированное в виде Big-endian и его подпись клиентом            
            var signedData = new byte[bigRandom.Length + prepareSign.Length];

            // Signed buffer is bigRandom followed by the server challenge; e.g. a 32-byte
            // bigRandom gives a 40-byte buffer with the 8 challenge bytes at offsets 32 to 39.
            Array.Copy(bigRandom, signedData, bigRandom.Length);
            Array.Copy(prepareSign, 0, signedData, bigRandom.Length, prepareSign.Length);
          
            signatureVerifier.BlockUpdate(signedData, 0, signedData.Length);

            // dirSign must be the client's signature over exactly that concatenated buffer, so the
            // challenge binds the login to this server-issued session.
            if (!signatureVerifier.VerifySignature(dirSign))
                throw new Exception("Сертифікат не пройшов аутентифікацію!");            

            #endregion

            var newCertDeterminated = false;
            EmployeeView employee = EmployeeDataAccess.GetEmployeeBySubjectKeyIdentifier(publicKeyId);

            // An unknown key id with a known subject DN is treated as a reissued certificate for
            // an existing employee.
            if (employee == null)
            {
                var emplWithSameDn = EmployeeDataAccess.GetEmployeeWithSameSubjectDn(x509Cert);
                if (emplWithSameDn == null)
                    throw new Exception("Не знайдено користувача за сертифікатом, який зберігається на НКІ");

                // The stored certificate blob carries a file name with the body; the old file name
                // is kept and paired with the new certificate bytes.
                var oldCertFileName = FileUtil.GetFileNameFromContent(emplWithSameDn.Certificate.ToArray());

                var newCertWithNames = FileUtil.FileNamePlusFileBodyToBinary(oldCertFileName, certificate);

                emplWithSameDn.Certificate = newCertWithNames;
                emplWithSameDn.IdKeyUsege = publicKeyId;
                // The change is only in memory here; the flag defers saving it until after the
                // session is opened.
                newCertDeterminated = true;
                employee = emplWithSameDn;
            }

            // The blocked check also covers an employee found through the DN fallback.
            if (employee.IsBlocked)
                throw new Exception(string.Format("Сертифікат користувача '{0}' заблокований. Вхід в систему заборонено.", employee.Name));

            // The session is already open when the organization update below runs, so an exception
            // there leaves it open.
            var open = OpenSessionForAuthorizedUser(employee, false);            

            if (newCertDeterminated)
            {
                var org = OrganizationDataAccess.GetOrganizationView(employee.IdOrganization);

                var employeesByOrg = EmployeeDataAccess.GetEmployeeViewList(org.Id);

                // Drops the stale copy of this employee from the list so that the copy carrying
                // the new certificate replaces it.
                employeesByOrg.RemoveAll(empl => empl.Id == employee.Id);

                employeesByOrg.Add(employee);

                // Sends the whole organization together with its full employee list, not only the
                // changed employee.
                UserClient.InsertOrUpdateOrganization(org, employeesByOrg);

                LogClient.AddLogMessage(employee.Id,
                                        string.Format("Користувачу '{0}' оновлено сертифікат", employee.Name), null,
                                        TypeLogMessage.UpdateInformation, null);
            }

            return open;
        }

        /// <summary>
        /// Only CrlException is rewrapped (same message, original as inner); other exceptions from
        /// verification propagate unchanged.
        /// </summary>
        public void VerifyCertificate(byte[] certificate, bool checkChain, DateTime checkDate)
        {
            try
            {
                X509CertificateUtils.VerifyCertificate(certificate, checkChain, checkDate);
            }
            catch (CrlException e)
            {
                throw new Exception(e.Message, e);
            }
        }

        byte[] IVerificationService.Connect(string clientProductVersion)
        {
            // Challenge length in bytes; UserAuthentication depends on the stored array, not on
            // this constant.
            var lenght = 8;
            byte[] toSignBytes = new byte[lenght];

            var sessionId = GenericContext<string>.Current.Value;

            var assambly = Assembly.GetExecutingAssembly();

            var fv = FileVersionInfo.GetVersionInfo(assambly.Location);

            var serverVersion = fv.ProductVersion;

            // A missing version is reported as an outdated client via WarningException.
            if (string.IsNullOrEmpty(clientProductVersion))
                throw new WarningException(string.Format("Версія клієнтського додатку нижча ніж версія серверного додатку ({0}). Необхідно встановити останні версії ПЗ.", serverVersion));

            // The literal "CreateSignatureCom" client name skips the check; any other value must
            // equal the server assembly's ProductVersion, ignoring case.
            if (!clientProductVersion.Equals("CreateSignatureCom", StringComparison.OrdinalIgnoreCase) &&
                    !serverVersion.Equals(clientProductVersion, StringComparison.OrdinalIgnoreCase))
                throw new WarningException(string.Format("Версія клієнтського додатку ({0}) не співпадає з версією серверного додатку ({1})", clientProductVersion, serverVersion));

            var byteGenersator = new RNGCryptoServiceProvider();
            byteGenersator.GetBytes(toSignBytes);

            // Overwrites any earlier challenge for this session, so only the bytes from the most
            // recent Connect are accepted.
            UsersOpenSession.PrepareSignatures[sessionId] = toSignBytes;

            return toSignBytes;
        }

        #endregion

        #region Private methods
        private bool OpenSessionForAuthorizedUser(EmployeeView employee, bool limitedMode)
        {
            // A previous session whose client can no longer be told is closed here all the same. First-entry
            // (anonymous) users all have the id 0, and each keeps its own session.
            string rejectMessage;
            // Applies only to full-mode logins; if notifying and closing through the client fails
            // (that method returns false on any exception), the old session is closed directly.
            if (!limitedMode && UsersOpenSession.UserHasActiveSession(employee.Id) &&
                !((IVerificationService)this).CloseSessionWithClientApplication(employee.Id))
                UsersOpenSession.CloseSession(UsersOpenSession.GetSessionIdByUserId(employee.Id), out rejectMessage);

            return UsersOpenSession.OpenSession(GenericContext<string>.Current.Value, employee, limitedMode);
        }
        #endregion

        #region Interface implementation

        bool IVerificationService.VerificationSessionId(string sessionId)
        {
            try
            {
                // Unknown sessions get false rather than an exception.
                if (!UsersOpenSession.SessionIsContains(sessionId))
                    return false;

                var op = UsersOpenSession.GetUserSessionOptions(sessionId);

                // Full data access is granted only to sessions not opened in limited mode.
                return !op.WorkOnlyCrippledMode;

            }
            catch (Exception e)
            {
                throw new Exception("Помилка при перевірці доступу до серверних даних на підставі номера поточної сесії", e);
            }
        }

        bool IVerificationService.VerificationSessionIdForCrippledMode(string sessionId)
        {
            try
            {
                // Any open session passes, whether limited or full.
                return UsersOpenSession.SessionIsContains(sessionId);
            }
            catch (Exception e)
            {
                throw new Exception("Помилка при верифікації сесії в режимі першого входу", e);
            }
        }

        bool IVerificationService.CloseSession(string sessionId)
        {
            string emegMessage;

            // A rejected close is turned into an exception carrying the reason, so the method only
            // ever returns true.
            if (!UsersOpenSession.CloseSession(sessionId, out emegMessage))
                throw new Exception(emegMessage);

            return true;
        }

        bool IVerificationService.AbortSession(string sessionId)
        {
            // The user id is read for the log entry before closing, because afterwards the lookup
            // would return -1.
            CYLEZOEventLog.WriteMessage(string.Format("Сесію № '{0}' користувача з ідентифікатором рядка '{1}' було закрито системою примусово", sessionId, ((IVerificationService)this).GetUserIdBySessionId(sessionId)), EventLogEntryType.Warning);

            return ((IVerificationService)this).CloseSession(sessionId);
        }

        bool IVerificationService.CloseSessionWithClientApplication(int userId)
        {
            try
            {
                var sessionId = UsersOpenSession.GetSessionIdByUserId(userId);

                // SingleOrDefault throws if more than one subscriber matches, which the catch
                // below turns into false.
                var subscibedClient = MainBussinesService.SubscribedClients.Where(cl => cl.Service == NameService.Main && cl.UserSessionId == sessionId).SingleOrDefault();

                var mainClient = new MainInstanceClient();
                // Unsubscribes the session from service events through a new main-service client
                // before the forced logout.
                mainClient.UnSubsribeClientToServiceEvents(sessionId);
                mainClient.Close();

                // якщо користувач підключений до клієнта, то роазлогуватись
                if (subscibedClient != null)
                {
                    var callback = subscibedClient.CurrentContext.GetCallbackChannel<IContractCallback>();
                    // Tells a connected client to close its session; the -1 arguments carry no
                    // record ids.
                    callback.OnCallback(NameService.UserService, ModeModification.ForceCloseSession, -1, -1);
                }

                ((IVerificationService) this).CloseSession(sessionId);

                return true;
            }
            catch
            {
                // Any failure, including from CloseSession, yields false, leaving the caller to
                // close the session itself.
                return false;
            }
        }

        int IVerificationService.GetUserIdBySessionId(string sessionId)
        {
            try
            {
                if (UsersOpenSession.SessionIsContains(sessionId))
                    return UsersOpenSession.GetUserSessionOptions(sessionId).UserId;
                // -1 marks an unknown session rather than throwing.
                return -1;

            }
            catch (Exception e)
            {
                throw new Exception("Помилка при отриманні ідентифікатора користувача за номером сесії", e);
            }
        }

        EmployeeView IVerificationService.GetUserBySessionId(string sessionId)
        {
            if (UsersOpenSession.SessionIsContains(sessionId)) {
                return UsersOpenSession.GetUserSessionOptions(sessionId).Employee;
            }
            // Unlike the id lookup, a missing session throws here.
            throw new Exception(string.Format("Не знайдено інформації про користувача за номером поточної сесії '{0}'", sessionId));
            
        }

        bool IVerificationService.UserHasActiveSession(int idUser)
        {
            try
            {
                return UsersOpenSession.UserHasActiveSession(idUser);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Помилка під час перевірки наявності у користувача з ідентифікатором {0} відкритої сесії", idUser), e);
            }
        }

        #endregion
    }


    #region Nested declarations

    /// <summary>
    /// Per-session record; it is a struct, so values read from the dictionary are copies.
    /// </summary>
    struct UserSessionOptions
    {
        public EmployeeView Employee { get; set; }

        public int UserId { get; set; }

        public bool WorkOnlyCrippledMode { get; set; }
    }

    /// <summary>
    /// Holds all session state in static fields, shared by every service instance in the process.
    /// </summary>
    public static class UsersOpenSession
    {
        /// <summary>
        /// Maps session id to its options; a session id can be present only once.
        /// </summary>
        private static readonly Dictionary<string, UserSessionOptions> Session = new Dictionary<string, UserSessionOptions>();

        /// <summary>
        /// One entry per open session, so the same user id appears more than once if that user
        /// holds several sessions; Remove drops one occurrence.
        /// </summary>
        private static readonly List<int> ActivUsers = new List<int>();

        private static readonly object ObjLock = new object();

        /// <summary>
        /// Сигнальный пакет сформированный сервером и отправленный клиенту для проведения аутентификации
        /// </summary>
        internal static readonly Dictionary<string, byte[]> PrepareSignatures = new Dictionary<string, byte[]>();

        /// <summary>
        /// Проверка наличия активной сессии у пользователя
        /// </summary>
        /// <param name="idUser"></param>
        /// <returns></returns>
        public static bool UserHasActiveSession(int idUser)
        {
            // Reads the list without taking ObjLock.
            return ActivUsers.Contains(idUser);
        }

        public static bool OpenSession(string sessionId, EmployeeView employee, bool workOnlyCrippledMode)
        {
            lock (ObjLock)
            {
                if (string.IsNullOrEmpty(sessionId))
                    throw new Exception("Помилка відкриття сесії: номер сесії не може бути порожнім");

                // A session id cannot be reopened until CloseSession removes it.
                if (Session.ContainsKey(sessionId))
                    throw new Exception("Помилка відкриття сесії: сесія з вказаним ключем вже існує");

                var userOpt = new UserSessionOptions 
                    {UserId = employee.Id, Employee = employee, WorkOnlyCrippledMode = workOnlyCrippledMode};


                Session.Add(sessionId, userOpt);
                // Both collections are updated under the same lock so they stay in step.
                ActivUsers.Add(employee.Id);
            }

            return true;
        }

        public static bool CloseSession(string sessionId, out string messageReject)
        {
            lock (ObjLock)
            {
                // Failures are reported through the out message and false rather than by throwing.
                messageReject = string.Empty;

                if (string.IsNullOrEmpty(sessionId))
                {
                    messageReject = "Помилка закриття сесії: Номер сесії не може бути пустим";
                    return false;
                }

                if (!Session.ContainsKey(sessionId))
                {
                    messageReject = "Помилка закриття сесії: сесія з вказаним ключем не існує";
                    return false;
                }

                // The user id is read before the entry is removed; removing either one alone would
                // leave the two collections out of step.
                ActivUsers.Remove(Session[sessionId].UserId);
                Session.Remove(sessionId);
                
                // Also discards any pending challenge for the session, so a new login must call
                // Connect again.
                if(PrepareSignatures.ContainsKey(sessionId))
                    PrepareSignatures.Remove(sessionId);
            }
            return true;
        }

        public static string GetSessionIdByUserId(int userId)
        {
            lock (ObjLock)
            {
                // With no match the default pair's Key is null, so callers receive null.
                string sessionId = Session.SingleOrDefault(pair => pair.Value.UserId == userId).Key;
                return sessionId;
            }
        }

        public static bool SessionIsContains(string sessionId)
        {
            return Session.ContainsKey(sessionId);
        }

        internal static UserSessionOptions GetUserSessionOptions(string sessionId)
        {
            // Returns a sentinel with UserId -1 and no employee instead of throwing for an unknown
            // session.
            if (!SessionIsContains(sessionId))
                return new UserSessionOptions { UserId = -1, Employee = null, WorkOnlyCrippledMode = false };
            return Session[sessionId];
        }
    }
    #endregion
}
