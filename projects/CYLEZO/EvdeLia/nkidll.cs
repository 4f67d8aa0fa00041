/*
 * Maps a device type code to a display name, and rewrites a comma-separated list of parts into a
 * sorted, unescaped form. DNSort splits its input on escaped commas and passes each piece to
 * separate. separate calls ReadPrefixedValue repeatedly to cut out values, which may be
 * double-quoted. DNSort then glues the escaped commas back, sorts the parts, puts a "cn=" part
 * first, and removes backslash escapes and doubled quotes.
 */
using System;
using System.Collections.Generic;

namespace EvdeLia
{
    public class nkidll
    {
        public static string GetTypeString(int devtype)
        {
            // Only the low byte is compared, so 0x1F0 gives "Криптопровайдер" the same as 240.
            devtype &= (int)0xFF;
            switch (devtype)
            {
                case 2: return "Пассивный";
                case 3: return "Активный";
                case 4: return "HSM";
                case 5: return "DSTU_2";
                case 6: return "RSA_2";
                case 240:return "Криптопровайдер";
                case 241: return "PKCS11";
                case 208: return "Арт-Мастер";
                default: return "Неизвестный";
            }
        }

        /// <summary>
        /// Reads one value from the start of CsValues and sets valueLength to the characters it
        /// used: leading spaces, quotes and the value up to the next delimiter. It returns false on
        /// blank input and on a quoted value with no closing quote.
        /// </summary>
        private static bool ReadPrefixedValue(string CsValues, char delimeter, ref string Value, ref int valueLength)
        {
            Value = string.Empty;
            int leading = CsValues.Length;
            CsValues = CsValues.TrimStart();
            leading -= CsValues.Length;
            if (CsValues == string.Empty) return false;
            // Inside a leading quote, a delimiter is kept as text and "" stands for one quote.
            // Without it, quotes are kept as text and the first delimiter ends the value.
            bool prefixed = (CsValues[0] == '\"');
            if (prefixed)
                CsValues = CsValues.Substring(1);

            bool complete = false;
            int i = 0;
            do
            {
                if (i > CsValues.Length - 1) break;

                if (CsValues[i] == delimeter)
                {
                    if (prefixed)
                    {
                        Value += CsValues[i];
                        i++;
                        continue;
                    }
                    else
                        complete = true;
                }
                else
                    if (CsValues[i] == '\"')
                    {
                        if (!prefixed)
                        {
                            Value += CsValues[i];
                            i++;
                            continue;
                        }

                        if (!((i != CsValues.Length - 1) && (CsValues[i + 1] == '\"')))
                            complete = true;
                        else
                        {
                            Value += '\"';
                            i += 2;
                        }
                    }
                    else
                    {
                        Value += CsValues[i];
                        i++;
                    }
            } while (!complete);
            if (prefixed && (!complete)) return false;

            // After the closing quote, any text before the next delimiter is skipped.
            if (prefixed) i++;
            while ((i < CsValues.Length) && (CsValues[i] != delimeter))
                i++;
            CsValues = CsValues.Substring(1);

            valueLength = leading + i;
            if (prefixed) valueLength += 1;
            return true;
        }

        private static List<string> separate(string s, char delimeter)
        {
            string tmp = string.Empty;
            int delta = 0;

            List<string> result = new List<string>();

            while (ReadPrefixedValue(s, delimeter, ref tmp, ref delta))
            {
                result.Add(tmp);
                // Example: for `a, "b,c"` the first read gives "a" with length 1, and the
                // delimiter is dropped. The second read gives "b,c" with length 6, which empties
                // s.
                s = s.Substring(delta);
                if (s.Length > 0) s = s.Substring(1);
            }

            return result;
        }

        public static string DNSort(string dn)
        {
            string result = string.Empty;

            List<string> resultList = new List<string>();
            string DnString = dn;
            // Splitting on the escaped comma first keeps it from separating parts. The loop below
            // adds "\," back between the last value of one piece and the first value of the next.
            // A piece left empty in the middle is removed, and the same index is retried.
            List<string> tmpListDn = new List<string>(DnString.Split(new string[] { "\\," }, StringSplitOptions.RemoveEmptyEntries));

            List<List<string>> fullList = new List<List<string>>();

            foreach (string s in tmpListDn)
                fullList.Add(separate(s, ','));

            for (int i = 0; i < fullList.Count - 1; i++)
            {
                fullList[i][fullList[i].Count - 1] = fullList[i][fullList[i].Count - 1] + @"\," + fullList[i + 1][0];
                fullList[i + 1].RemoveAt(0);
                if ((fullList[i + 1].Count == 0) && (i + 1 < (fullList.Count - 1)))
                {
                    fullList.RemoveAt(i + 1);
                    i--;
                }
            }


            for (int i = 0; i < fullList.Count; i++)
                resultList.AddRange(fullList[i]);

            for (int i = 0; i < resultList.Count; i++)
                resultList[i] = resultList[i].Trim();


            // Example: `O=x\, y, CN=z` becomes ["CN=z", "O=x\,y"]. The space after the escaped
            // comma is trimmed away.
            resultList.Sort();
            foreach (string s in resultList)
            {
                if (s.TrimStart().ToLower().StartsWith("cn="))
                {
                    resultList.Remove(s);
                    resultList.Insert(0, s);
                    break;
                }
            }

            foreach (string s in resultList)
            {
                if (s.Trim() != string.Empty)
                    result += ", " + s.Trim();
            }
            if (result.Length > 2)
                result = result.Substring(2);

            string tmp = string.Empty;
            // A double backslash becomes one backslash, and any lone backslash is removed. The
            // trailing backslash added by the last part is then cut off. So `CN=z, O=x\,y` becomes
            // `CN=z, O=x,y`.
            foreach (string s in result.Split(new string[] { @"\\" }, StringSplitOptions.None))
            {
                foreach (string k in s.Split(new char[] { '\\' }))
                {
                    tmp += k;
                }
                tmp += '\\';
            }
            if (tmp.Length > 1)
                tmp = tmp.Substring(0, tmp.Length - 1);
            result = tmp;
            return result.Replace("\"\"", "\"");
        }
    }
}
