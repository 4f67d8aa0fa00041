/*
 * Converts byte arrays and 64-bit numbers to hexadecimal text, and text back to bytes. Output is
 * always uppercase, while parsing accepts either case.
 */
using System;
using System.Text;

namespace EvdeLia
{
    /// <summary>
    /// Перетворення байтів і чисел у шістнадцятковий рядок і назад.
    /// </summary>
    public static class HexEncoding
    {
        public static string ToString(byte[] bytes)
        {
            var result = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
                result.Append(b.ToString("X2"));
            return result.ToString();
        }

        public static string ToString(long value)
        {
            // The result always has 16 digits, and a negative value shows its two's complement.
            // For example, 255 gives "00000000000000FF" and -1 gives "FFFFFFFFFFFFFFFF".
            return value.ToString("X16");
        }

        /// <summary>
        /// Символи, що не є шістнадцятковими цифрами (пробіли, дефіси), пропускаються.
        /// </summary>
        public static byte[] GetBytes(string hexString)
        {
            var digits = new StringBuilder(hexString.Length);
            foreach (var c in hexString)
                if (Uri.IsHexDigit(c))
                    digits.Append(c);
            // The digit count is checked after filtering. For example, "0A-F" keeps "0AF", which
            // has three digits, and throws.
            if (digits.Length % 2 != 0)
                throw new FormatException("Непарна кількість шістнадцяткових цифр");
            var result = new byte[digits.Length / 2];
            // Each pair of digits becomes one byte, so "0a ff" gives {0x0A, 0xFF}.
            for (int i = 0; i < result.Length; i++)
                result[i] = Convert.ToByte(digits.ToString(i * 2, 2), 16);
            return result;
        }
    }
}
