using System.Text;

namespace Encryption
{
    /// <summary>
    /// Encrypter/decrypter for ini files.
    /// </summary>
    public class IniFileEncryption
    {
        /// <summary>
        /// Every value written under this key depends on it; changing it leaves existing values
        /// undecryptable.
        /// </summary>
        private const string EncryptionKey = @"SvcPutProfileEncodedString";
        private static readonly NovaBlowfish NovaBlowfish;

        static IniFileEncryption()
        {
            // The key schedule runs once per process. Afterwards the instance only reads its
            // tables, so all calls share it.
            NovaBlowfish = new NovaBlowfish(Encoding.UTF8.GetBytes(EncryptionKey));
        }

        /// <summary>
        /// Encrypts a string.
        /// </summary>
        /// <param name="data">A string that should be encrypted.</param>
        /// <returns>An encrypted string.</returns>
        public static string Encrypt(string data)
        {
            return NovaBlowfish.Encrypt(data);
        }

        /// <summary>
        /// Decrypts a string.
        /// </summary>
        /// <param name="data">A string that should be decrypted.</param>
        /// <returns>A decrypted string.</returns>
        public static string Decrypt(string data)
        {
            return NovaBlowfish.Decrypt(data);
        }
    }
}
