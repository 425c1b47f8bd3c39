/*
 * Checks that EncryptionUtility round-trips text under its built-in pass phrase and under a
 * caller's pass phrase, that a wrong pass phrase throws, and how null or empty text and pass
 * phrases are handled.
 */
using System;
using System.Security.Cryptography;
using Xunit;

namespace Encryption.Tests
{
    /// <summary>
    /// Tests of <see cref="EncryptionUtility"/>.
    /// </summary>
    public class EncryptionUtilityTests
    {
        /// <summary>
        /// Holds non-ASCII letters, so the round trips also cover characters that take more than
        /// one byte.
        /// </summary>
        private const string Text = "Grüße aus dem Büro, 42!";

        [Fact]
        public void EncryptThenDecryptWithBuiltInPassPhraseGivesTextBack()
        {
            string cipher = EncryptionUtility.Encrypt(Text);

            Assert.NotEqual(Text, cipher);
            // FromBase64String throws on anything that is not Base64, so this checks both the
            // format and that the cipher is not empty.
            Assert.NotEmpty(Convert.FromBase64String(cipher));
            Assert.Equal(Text, EncryptionUtility.Decrypt(cipher));
        }

        [Fact]
        public void EncryptThenDecryptWithPassPhraseGivesTextBackOnlyUnderThatPassPhrase()
        {
            string cipher = EncryptionUtility.Encrypt(Text, "caller's pass phrase");

            Assert.Equal(Text, EncryptionUtility.Decrypt(cipher, "caller's pass phrase"));
            // ThrowsAny also accepts subclasses, so any CryptographicException counts; the wrong
            // pass phrase must fail rather than return other text.
            Assert.ThrowsAny<CryptographicException>(() => EncryptionUtility.Decrypt(cipher, "another pass phrase"));
        }

        [Fact]
        public void NullInputEncryptsAsEmptyAndEmptyCipherDecryptsToEmpty()
        {
            // Comparing two separate calls only holds if encryption gives the same output for the
            // same input.
            Assert.Equal(EncryptionUtility.Encrypt(string.Empty), EncryptionUtility.Encrypt(null));
            Assert.Equal(string.Empty, EncryptionUtility.Decrypt(EncryptionUtility.Encrypt(null)));
            // An empty or null cipher must decrypt to an empty string instead of throwing.
            Assert.Equal(string.Empty, EncryptionUtility.Decrypt(string.Empty));
            Assert.Equal(string.Empty, EncryptionUtility.Decrypt(null, "caller's pass phrase"));
        }

        [Fact]
        public void EmptyPassPhraseMeansBuiltInPassPhrase()
        {
            string cipher = EncryptionUtility.Encrypt(Text, string.Empty);

            Assert.Equal(EncryptionUtility.Encrypt(Text), cipher);
            Assert.Equal(Text, EncryptionUtility.Decrypt(cipher, null));
        }
    }
}
