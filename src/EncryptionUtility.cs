using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Encryption
{
    /// <summary>
    /// AES text encryption with the key and IV both derived from the passphrase. The same input and
    /// passphrase therefore always give the same Base64 output.
    /// </summary>
    public static class EncryptionUtility
    {
        /// <summary>
        /// This is the fallback whenever a caller passes a null or empty passphrase. Changing it
        /// means text encrypted under it can no longer be decrypted.
        /// </summary>
        private const string PassPhrase = "Pas5pr@se";

        /// <summary>
        /// Passing null selects the fallback passphrase, in Encrypt and in Decrypt.
        /// </summary>
        public static string Encrypt(string input) => Encrypt(input, passPhrase: null);
        public static string Decrypt(string input) => Decrypt(input, passPhrase: null);

        /// <summary>
        /// Encrypt a string.
        /// </summary>
        /// <param name="input">String to be encrypted</param>
        /// <param name="passPhrase">Password</param>
        /// <returns>An encrypted string</returns>
        public static string Encrypt(string input, string passPhrase)
        {
            // A null input encrypts as the empty string. That still yields one padded block: 16
            // bytes, or 24 Base64 characters.
            if (input == null) { input = string.Empty; }

            if (string.IsNullOrEmpty(passPhrase)) { passPhrase = PassPhrase; }
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(input);
            // The passphrase bytes also serve as the salt. Rfc2898DeriveBytes throws unless the
            // salt is at least 8 bytes, so a passphrase shorter than 8 UTF-8 bytes fails here.
            byte[] saltBytes = Encoding.UTF8.GetBytes(passPhrase);
            string encryptedText;

            // Create uninitialized AES encryption object.
            using (AesManaged symmetricKey = new AesManaged())
            {
                Rfc2898DeriveBytes passwordBytes =
                    new Rfc2898DeriveBytes(passPhrase, saltBytes);

                // Cipher Block Chaining (CBC) is the default encryption mode.
                // Use default options for other symmetric key parameters.

                symmetricKey.BlockSize = symmetricKey.LegalBlockSizes[0].MaxSize;
                // For AesManaged these maxima are a 128-bit block and a 256-bit key. So 32 key
                // bytes and 16 IV bytes are drawn.
                symmetricKey.KeySize = symmetricKey.LegalKeySizes[0].MaxSize;
                // Key and IV come from one derived byte stream, key first. Decrypt must draw them
                // in the same order to get the same values.
                symmetricKey.Key = passwordBytes.GetBytes(symmetricKey.KeySize / 8);
                symmetricKey.IV = passwordBytes.GetBytes(symmetricKey.BlockSize / 8);


                // Generate encryptor from the existing key bytes and initialization
                // vector. Key size will be defined based on the number of the key
                // bytes.
                using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor())
                {
                    // Define memory stream which will be used to hold encrypted data.
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // Define cryptographic stream (always use Write mode for encryption).
                        using (CryptoStream cryptoStream =
                                new CryptoStream(memoryStream, encryptor,
                                                  CryptoStreamMode.Write))
                        {
                            // Start encrypting.
                            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

                            // Finish encrypting.
                            cryptoStream.Flush();
                            // Close writes the final PKCS7-padded block; Flush alone leaves it
                            // out. Example: 20 plaintext bytes become 32 cipher bytes, 44 Base64
                            // characters.
                            cryptoStream.Close();

                            // Convert our encrypted data from a memory stream into a
                            // byte array.
                            byte[] cipherTextBytes = memoryStream.ToArray();

                            // Convert encrypted data into a base64-encoded string.
                            encryptedText = Convert.ToBase64String(cipherTextBytes);
                        }
                    }
                }
            }

            return encryptedText;
        }

        /// <summary>
        /// Decrypts a string.
        /// </summary>
        /// <param name="input">A string to be decrypted</param>
        /// <param name="passPhrase">Password</param>
        /// <returns>A decrypted string</returns>
        public static string Decrypt(string input, string passPhrase)
        {
            if (string.IsNullOrEmpty(passPhrase)) { passPhrase = PassPhrase; }
            // Null or empty input returns empty without decrypting. Encrypt(null), by contrast,
            // returns a 24-character string.
            if (string.IsNullOrEmpty(input)) { return string.Empty; }

            // Input that is not valid Base64 throws FormatException here.
            byte[] cipherTextBytes = Convert.FromBase64String(input);
            byte[] saltBytes = Encoding.UTF8.GetBytes(passPhrase);
            string plainText;
            using (AesManaged symmetricKey = new AesManaged())
            {
                Rfc2898DeriveBytes passwordBytes =
                    new Rfc2898DeriveBytes(passPhrase, saltBytes);

                // Cipher Block Chaining (CBC) is the default encryption mode.
                // Use default options for other symmetric key parameters.

                symmetricKey.BlockSize = symmetricKey.LegalBlockSizes[0].MaxSize;
                // Key and IV must be derived exactly as in Encrypt, key before IV, or the text
                // cannot be recovered.
                symmetricKey.KeySize = symmetricKey.LegalKeySizes[0].MaxSize;
                symmetricKey.Key = passwordBytes.GetBytes(symmetricKey.KeySize / 8);
                symmetricKey.IV = passwordBytes.GetBytes(symmetricKey.BlockSize / 8);


                // Generate decryptor from the existing key bytes and initialization
                // vector. Key size will be defined based on the number of the key
                // bytes.
                using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor())
                {
                    // Define memory stream which will be used to hold decrypted data.
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // Define cryptographic stream in Write mode.
                        using (CryptoStream cryptoStream =
                                new CryptoStream(memoryStream, decryptor,
                                                  CryptoStreamMode.Write))
                        {
                            // Start decrypting.
                            cryptoStream.Write(cipherTextBytes, 0, cipherTextBytes.Length);

                            // Finish decrypting.
                            cryptoStream.Flush();
                            // Close decrypts the last block and strips its padding. A wrong
                            // passphrase or altered input usually fails here with
                            // CryptographicException.
                            cryptoStream.Close();

                            // Convert our decrypted data from a memory stream into a
                            // byte array.
                            byte[] plainTextBytes = memoryStream.ToArray();

                            // Convert decrypted data into a string.
                            plainText = Encoding.UTF8.GetString(plainTextBytes, 0, plainTextBytes.Length);
                        }
                    }
                }
            }

            return plainText;
        }
    }
}
