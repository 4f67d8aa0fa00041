/*
 * Holds two separate string values, a name and a full name, each freely readable and settable with
 * no checks.
 */
namespace CYLEZO.FtpAccess
{
    public class RemoteFile
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Kept apart from _name and never derived from it, so the two can disagree; both stay null
        /// until set.
        /// </summary>
        private string _fullname;
        public string FullName
        {
            get { return _fullname; }
            set { _fullname = value; }
        }


    }
}
