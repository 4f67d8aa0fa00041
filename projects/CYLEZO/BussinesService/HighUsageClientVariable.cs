/*
 * Holds the signed-in user's identity and session state in static fields shared by the whole
 * process. Anything can read or write them through plain properties that do no checks. Until
 * assigned they keep the type defaults: a null certificate, session id and name, 0 for the id,
 * false for first-entry mode and UserGroup.Unknown for the group.
 */
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.BussinesService
{
    public class HighUsageClientVariable
    {   
        /// <summary>
        /// The setter stores the array reference, so later changes to the caller's array show
        /// through UserCertificate.
        /// </summary>
        private static byte[] _userCertificate;
        public static byte[] UserCertificate
        {
            get { return _userCertificate; }
            set { _userCertificate = value; }
        }

        private static int _userId;
        public static int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        private static string _currentSessionId;
        public static string CurrentSessionId
        {
            get { return _currentSessionId; }
            set { _currentSessionId = value; }
        }
        
        private static string _userName;
        public static string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        private static bool _isFirstEntryMode;
        public static bool IsFirstEntryMode
        {
            get { return _isFirstEntryMode; }
            set { _isFirstEntryMode = value; }
        }

        private static UserGroup _userGroup;
        public static UserGroup UserGroup
        {
            get { return _userGroup; }
            set { _userGroup = value; }
        }
    }
}
