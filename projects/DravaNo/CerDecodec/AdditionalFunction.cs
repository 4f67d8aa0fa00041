/*
 * Provides helpers for ASN.1 object identifiers, decimal text and byte arrays. Oidstr2Octets
 * encodes a dotted OID string into base-128 octets and OidToString decodes them back. The digit
 * helpers build and parse decimal strings without culture formatting, and the array helpers
 * compare and reverse byte arrays in place. The int constants are error codes and a depth limit.
 */
using System;

namespace CerDecodec
{
    class AdditionalFunction
    {
        public const int eerrSuccessful = 0;
        public const int eerrCancelSearch = -11;
        //-----------------------------------------------

        public const int derrInvalidType = -1;
        public const int derrInvalidPathType = -2;
        public const int derrOutOfBounds = -3;
        public const int derrElementTooLong = -4;
        public const int derrInvalidTemplate = -5;
        public const int derrInvalidValue = -6;

        public const int DeepSeqLst = 80;  //Глубина списка контекста 

        //------------------------------------------------

        //перевод строки октет индефикатора объекта в массив октетов
        //s - исходная строка
        //iNum - номер записываемого октета после последнего кодированного(0...)
        public static int Oidstr2Octets(string s, byte[] DataBuf, int iNum)
        {
            // The start position is kept so the return value is the count of octets written.
            int iBegin = iNum;
            int t;
            int temp;

            //разбор первых двух чисел
            if (s[0] == '.')
            {
                // A leading '.' turns off the folding of the first arc into the second, so every
                // arc is encoded on its own.
                t = 1;
                temp = -1;
            }
            else
            {
                // Otherwise the first arc must be a single digit at s[0], with s[1] the dot, and
                // it is folded into the next arc as first*40+second.
                t = 2;
                temp = Convert.ToByte(s[0]) - 48;
            }

            int tsn = 0;
            while (t < s.Length)
            {
                while ((t < s.Length) && (s[t] != '.'))
                {
                    tsn = tsn * 10 + (Convert.ToByte(s[t]) - 48);
                    t++;
                }
                t++;


                // Writes high base-128 groups with bit 0x80 set, most significant first, for
                // values of up to 35 bits, then the low group without it. For "1.2.840" this gives
                // 0x2A (2+40) for the first pair, then 0x86 and 0x48 for 840 (6*128+72). DataBuf
                // must have room from iNum onward.
                for (int i = 4; i >= 1; i--)
                    if ((tsn >> i * 7) != 0)
                    {
                        DataBuf[iNum] =
                            (byte)((tsn >> i * 7) & 0x7F | 0x80);
                        iNum++;
                    }

                if (temp >= 0)
                    tsn = tsn + temp * 40;

                DataBuf[iNum] = (byte)(tsn & 0x7F);
                iNum++;
                tsn = 0;
                temp = -1;
            }
            return iNum - iBegin;
        }

        static public string Int2PadZZ(int a)
        {
            string s = "";
            char c;
            // Only the last two decimal digits are kept, for example 7 gives "07" and 2024 gives
            // "24". Input must be non-negative for digit characters.
            c = (char)(a / 10 % 10 + 48);
            s = s + c;
            c = (char)(a % 10 + 48);
            s = s + c;
            return s;
        }

        static public string Int4PadZZ(int a)
        {
            string s = "";
            char c;
            // Same scheme with four digits; for example 5 gives "0005".
            c = (char)(a / 1000 % 10 + 48);
            s = s + c;
            c = (char)(a / 100 % 10 + 48);
            s = s + c;
            c = (char)(a / 10 % 10 + 48);
            s = s + c;
            c = (char)(a % 10 + 48);
            s = s + c;
            return s;
        }

        static public string Int2Str(int n)
        {
            string s = "";
            // The do-while makes 0 yield "0" rather than an empty string.
            do
            {
                s = (char)(n % 10 + 48) + s;
                n = n / 10;
            } while (n != 0);
            return s;
        }

        static public int Str2Int(string s)
        {
            int r = 0;
            for (int i = 0; i < s.Length; i++)
            {
                // Any non-digit gives -1; an empty string gives 0.
                if ((s[i] < '0') || (s[i] > '9'))
                {
                    return -1;
                }
                r = r * 10 + (byte)(s[i]) - 48;
            }
            return r;
        }

        //Сравнение массивов
        public static bool StructIsEqual(byte[] stc1, byte[] stc2, int sz)
        {
            // Only the first sz bytes are compared; both arrays need at least sz elements.
            for (int i = 0; i < sz; i++)
                if (!(stc1[i] == stc2[i]))
                    return false;
            return true;
        }

        //Изменение порядка в массиве байт на обратный
        public static void ByteReverse(ref byte[] Buf, int n)
        {
            int c = 0; //Счетчик
            int r = n - 1; //Указатель на конец массива
            byte tem;
            // Swaps the first n bytes end to end in place. For odd n the middle byte stays where
            // it is.
            for (int i = 0; i < n / 2; i++)
            {
                tem = Buf[c];
                Buf[c++] = Buf[r];
                Buf[r--] = tem;
            }
        }

        //Конвертирует ObjectIdentefier из индефикатора в строку
        public static string OidToString(ref byte[] Buf, int n)
        {
            int i = 0;
            int temp = 0;
            string s = "";
            while (i < n)
            {
                temp = 0;
                do
                {
                    // Accumulates 7 bits per byte while bit 0x80 marks continuation. The first
                    // value is split by 40, so bytes 0x2A 0x86 0x48 decode to 42, giving "1.2",
                    // and then 840, giving "1.2.840".
                    temp = (temp << 7) + (Buf[i] & 0x7F);
                    i++;
                } while ((Buf[i - 1] & 0x80) != 0);

                if (s == "")
                {
                    s = Int2Str(temp / 40) + "." + Int2Str(temp % 40);

                }
                else
                {
                    s = s + "." + Int2Str(temp);
                }
            }
            return s;
        }
    }
}
