/*
 * Checks both directions of FileUtil's name-plus-body packing, using inline values and a temporary
 * file that is deleted afterwards. It also checks which e-mail and host:port strings
 * DataTypesVerification.ValidateUserEmail reports as breaking its rules.
 */
using System;
using System.IO;
using System.Text;
using UserIUtils.Types;
using UserIUtils.Verified;
using Xunit;

namespace UserIUtils.Tests
{
    public class TypesTests
    {
        [Fact]
        public void FileNameAndBodyPackIntoOneArrayAndBack()
        {
            byte[] body = { 0, 1, 2, 255 };
            // The packed array holds a two-byte name length, then the name bytes, then the body
            // unchanged.
            byte[] packed = FileUtil.FileNamePlusFileBodyToBinary(@"C:\docs\Звіт.pdf", body);

            // The folder is cut off; the name's length leads, high byte first.
            Assert.Equal("Звіт.pdf", packed.GetFileNameFromContent());
            Assert.Equal(body, packed.GetFileBodyFromContent());
            // With this four-byte body, the prefix must equal the array length minus the body and
            // the two prefix bytes.
            Assert.Equal(packed.Length - body.Length - 2, (packed[0] << 8) + packed[1]);

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".crt");
            File.WriteAllBytes(path, body);
            try
            {
                // The path-only overload reads the body from disk and packs the file's own name.
                byte[] fromFile = FileUtil.FileNamePlusFileBodyToBinary(path);
                Assert.Equal(Path.GetFileName(path), FileUtil.GetFileNameFromContent(fromFile));
                Assert.Equal(body, FileUtil.GetFileBodyFromContent(fromFile));
            }
            finally
            {
                File.Delete(path);
            }

            // The file was deleted in the finally block, so the path-only overload throws instead
            // of packing anything.
            Assert.Throws<FileNotFoundException>(() => FileUtil.FileNamePlusFileBodyToBinary(path));
            Assert.Throws<ArgumentNullException>(() => FileUtil.FileNamePlusFileBodyToBinary(string.Empty, body));
            Assert.Throws<ArgumentNullException>(() => new byte[0].GetFileBodyFromContent());
            // A name longer than 255 bytes is packed, but not read back.
            byte[] longName = FileUtil.FileNamePlusFileBodyToBinary(new string('a', 300), body);
            Assert.Throws<FormatException>(() => longName.GetFileNameFromContent());
            Assert.Throws<FormatException>(() => longName.GetFileBodyFromContent());

            long length;
            byte[] name = FileUtil.StringToByteArray("abc", out length);
            // For "abc" the prefix is 0 then 3, so both the array and the reported length are 5
            // bytes.
            Assert.Equal(new byte[] { 0, 3, (byte)'a', (byte)'b', (byte)'c' }, name);
            Assert.Equal(5, length);
            // A null string produces an empty array.
            Assert.Empty(FileUtil.StringToByteArray(null, out length));
        }

        [Fact]
        public void EmailAndHostPortRulesReportInvalidValues()
        {
            // The method returns true when a value breaks the rules, so every accepted value here
            // must return false.
            foreach (string valid in new[] { "user@mail.com", "first.last@sub.domain.ua", "a_b-c@x.org", "127.0.0.1:8080" })
                Assert.False(DataTypesVerification.ValidateUserEmail(valid), valid);

            // These strings cover misplaced dots, extra or missing parts, spaces, non-Latin
            // domains and malformed host:port pairs.
            foreach (string invalid in new[]
            {
                "user", "user@mail", "user@mail.c", "us..er@mail.com", ".user@mail.com", "user.@mail.com",
                "user@mail..com", "a@b@mail.com", "us er@mail.com", "user@пошта.com",
                "127.0.0.1:80", "127.0.0:8080", "1270.0.0.1:8080", ":8080", "host:", "a:b:c"
            })
                Assert.True(DataTypesVerification.ValidateUserEmail(invalid), invalid);

            // An empty string is not reported, but null is reported when the second argument is
            // true.
            Assert.False(DataTypesVerification.ValidateUserEmail(string.Empty));
            Assert.True(DataTypesVerification.ValidateUserEmail(null, true));
        }
    }
}
