using System;
using System.Net;
using System.Net.Sockets;

namespace UserIUtils.Verified
{
    using System.Text.RegularExpressions;
    /// <summary>
    /// The check methods return true when the input is invalid, not when it is valid.
    /// </summary>
    public class DataTypesVerification
    {
        #region Verification data

        /// <summary>
        /// Verifies email address
        /// </summary>
        /// <param name="eMail">E-mail address</param>
        /// <param name="errorEmpty">If field is empty generate error</param>
        /// <returns>true if e-mail is invalid</returns>
        public static Boolean ValidateUserEmail(string eMail, Boolean errorEmpty)
        {
            string sep;
            string dot = ".";
            String[] dataList;
            Int32 point = 0;

            // An empty or null value is invalid only when errorEmpty is true.
            if (string.IsNullOrEmpty(eMail))
            {
                return errorEmpty;
            }

            //valid e-mail address
            if (eMail.IndexOf("@") != -1)
            {
                sep = "@";
                // Any character outside digits, letters, '.', '@', ':', '_' and '-' makes it
                // invalid; more than one '@' fails the split check below.
                if (Regex.Match(eMail, "[^0123456789.@:a-zA-Z_-]").Success == true) return true;

                dataList = eMail.Split(sep.ToCharArray());
                if (dataList.Length != 2) { return true; }
                if (dataList[0].Length == 0) { return true; }
                if (dataList[0].LastIndexOf(dot) != -1)
                {
                    //first part must not end with a dot
                    if ((dataList[0].Length - dataList[0].LastIndexOf(dot)) == 1) { return true; }
                    //вся первая часть не должна начинаться с точки
                    if (dataList[0].IndexOf(dot) == 0) return true;
                }
                //Multi character recurring point, such as "..", and so on, including the one preceding the point
                point = MultiPoint(dataList[0], dot);

                // MultiPoint returns 20 when two dots are adjacent or the part starts with a dot,
                // for example "a..b".
                if (point == 20) { return true; }
                if (dataList[1].IndexOf(dot) == -1) { return true; }
                //Multi character recurring point, such as "..", and so on, including the one preceding the point
                point = MultiPoint(dataList[1], dot);
                if (point == 20) { return true; }
                //Domain must be at least 2 characters length after point
                if ((dataList[1].Substring(dataList[1].LastIndexOf(dot) + 1).Length) < 2) { return true; }
                return false;
            }

            //valid IP address
            else if((eMail.IndexOf(":") != -1))
            {
                if (Regex.Match(eMail, "[^0123456789.:a-zA-Z_-]").Success == true)
                {
                    return true;
                }

                sep = ":";
                dataList = eMail.Split(sep.ToCharArray());

                if (dataList.Length != 2)
                {
                    return true;
                }

                //Host and port must not be empty, port must be at least 4 characters long
                if (dataList[0].Length == 0) return true;
                if (dataList[1].Length == 0) return true;
                // The port must have 4 or more characters, so "host:80" is rejected and
                // "host:8080" is accepted.
                if(dataList[1].Length < 4) return true;
                //if not use DNS name
                if (!Regex.IsMatch(eMail, "[a-zA-Z_-]"))
                {
                    //Multi character recurring point, such as "..", and so on, including the one preceding the point
                    point = MultiPoint(dataList[0], dot, 3);

                    // With a limit of 3, 30 means a group between dots is longer than 3
                    // characters, for example "1234.1.1.1".
                    if ((point == 20) || (point == 30)) return true;
                    // A numeric host must hold exactly 3 dots, so it has four groups.
                    if (!((dataList[0].Length - (dataList[0].Replace(dot, "").Length) == 3)))
                        return true;

                    //If there are letters in the dataList[1]
                    if (Regex.Match(dataList[1], "[^0123456789]").Success == true)
                    {
                        return true;
                    }
                }
                //else use DNS tests
                else
                {
                    //use functions .net
                    try
                    {
                        // A host name must resolve; only HostNotFound marks it invalid, and other
                        // socket errors count as valid.
                        string ipAdress = Dns.GetHostEntry(dataList[0]).AddressList[0].ToString();
                    }
                    catch (SocketException socketException)
                    {
                        if (socketException.SocketErrorCode == SocketError.HostNotFound)
                            return true;
                    }
                }
                return false;
            }
            // A value with neither '@' nor ':' is always invalid.
            return true;
        }

        /// <summary>
        /// Verifies email address
        /// </summary>
        /// <param name="eMail">E-mail address</param>
        /// <returns>true if e-mail is invalid</returns>
        public static Boolean ValidateUserEmail(String eMail)
        {
            return ValidateUserEmail(eMail, false);
        }

        /// <summary>
        /// Check is recurring character, such as "..", and so on
        /// </summary>
        /// <param name="Source">Source string</param>
        /// <param name="point">point</param>
        /// <param name="difference">location within which point</param>
        private static Int32 MultiPoint(String Source, String point, Int32 difference)
        {
            Int32 a = 0;
            Int32 b = 0;

            for (Int32 i = 0; i < Source.Length; i++)
            {
                b = Source.IndexOf(point, a);
                if (b == -1)
                {
                    // With a limit set, the part after the last dot is checked against the limit
                    // too; otherwise -1 means no fault was found.
                    if (Source.Substring(a).Length > difference && difference != 0) a = 30;
                    else a = -1;
                    break;
                }
                // Purpose recurring point, for example, "dot.dot."
                if (b - ((a - 1)) <= 1)
                {
                    a = 20;
                    break;
                }
                if (b - ((a - 1)) - 1 > difference && difference != 0)
                {
                    a = 30;
                    break;
                }
                // The next search starts just after this dot; the loop stops at the first fault or
                // when no dots are left.
                a = b + 1;
            }
            return a;
        }

        /// <summary>
        /// Check is recurring character, such as "..", and so on
        /// </summary>
        /// <param name="Source">Source string</param>
        /// <param name="point">point</param>
        private static Int32 MultiPoint(String Source, String point)
        {
            return MultiPoint(Source, point, 0);
        } 
        #endregion

    }


}
