/*
 * Checks that NovaBlowfish round-trips text as hex in whole blocks, in the default or a caller's
 * encoding, that IniFileEncryption still reads and writes a fixed known value, and which
 * exceptions malformed hex raises.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Encryption.Tests
{
    /// <summary>
    /// Tests of <see cref="NovaBlowfish"/> and <see cref="IniFileEncryption"/>.
    /// </summary>
    public class NovaBlowfishTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own cipher
        /// object with the same key.
        /// </summary>
        private readonly NovaBlowfish blowfish = new NovaBlowfish(Encoding.UTF8.GetBytes("caller's key"));

        [Fact]
        public void EncryptThenDecryptGivesTextBackAsLowerCaseHexOfWholeBlocks()
        {
            string cipher = blowfish.Encrypt("Hello, world");

            Assert.Matches(new Regex("^[0-9a-f]+$"), cipher);
            // Sixteen hex digits make one 8-byte block; the 12 bytes of "Hello, world" fill two
            // blocks, giving 32 digits.
            Assert.Equal(0, cipher.Length % 16);
            Assert.Equal("Hello, world", blowfish.Decrypt(cipher));
        }

        [Fact]
        public void EncryptThenDecryptInCallersEncodingGivesNonAsciiTextBack()
        {
            // Decrypt must be given the same encoding, here UTF-16, that Encrypt used.
            string cipher = blowfish.Encrypt("Grüße, Ωμέγα", Encoding.Unicode);

            Assert.Equal("Grüße, Ωμέγα", blowfish.Decrypt(cipher, Encoding.Unicode));
        }

        [Fact]
        public void IniFileValuesWrittenBeforeStayReadable()
        {
            // Stored cipher text whose encryption must stay unchanged so that existing values keep
            // decrypting.
            const string Cipher = "656a479e345f79b2b3fcaaa6909a10ccd71300a4ca4c5618";

            Assert.Equal("Server=db01;User=admin", IniFileEncryption.Decrypt(Cipher));
            Assert.Equal(Cipher, IniFileEncryption.Encrypt("Server=db01;User=admin"));
        }

        [Fact]
        public void TextFillingWholeBlocksWithTerminatorAndUpperCaseHexDecrypt()
        {
            // Seven bytes and the terminator fill one block.
            string cipher = blowfish.Encrypt("1234567");

            Assert.Equal("1234567", blowfish.Decrypt(cipher));
            // Decrypt also accepts upper-case hex.
            Assert.Equal("1234567", blowfish.Decrypt(cipher.ToUpperInvariant()));
        }

        [Fact]
        public void MalformedCipherTextThrowsWithItsMessage()
        {
            // Assert.Throws matches only the exact type Exception, not subclasses; "abc" has an
            // odd number of digits.
            Assert.Equal("The binary key cannot have an odd number of digits",
                Assert.Throws<Exception>(() => blowfish.Decrypt("abc")).Message);
            // "abcdef" parses to three bytes, which is not a whole 8-byte block.
            Assert.Equal("Invalid Length", Assert.Throws<Exception>(() => blowfish.Decrypt("abcdef")).Message);
        }
    }
}
