using System;
using System.Text;
using Encryption;

namespace Example
{
    /// <summary>
    /// Encrypts a text with each class of the library and decrypts it back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Prints, for the text, one line a class: the cipher text and the text decrypted back from it.
        /// </summary>
        /// <param name="args">The text and the key.</param>
        /// <returns>0 on success, 1 without two arguments.</returns>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: dotnet run --project example -- \"<text>\" \"<key>\"");
                return 1;
            }

            string text = args[0];
            string key = args[1];

            string cipher = EncryptionUtility.Encrypt(text);
            Console.WriteLine($"EncryptionUtility (built-in pass phrase): {cipher} -> {EncryptionUtility.Decrypt(cipher)}");

            cipher = EncryptionUtility.Encrypt(text, key);
            Console.WriteLine($"EncryptionUtility (key as pass phrase): {cipher} -> {EncryptionUtility.Decrypt(cipher, key)}");

            NovaBlowfish blowfish = new NovaBlowfish(Encoding.UTF8.GetBytes(key));
            cipher = blowfish.Encrypt(text);
            Console.WriteLine($"NovaBlowfish (key): {cipher} -> {blowfish.Decrypt(cipher)}");

            cipher = IniFileEncryption.Encrypt(text);
            Console.WriteLine($"IniFileEncryption: {cipher} -> {IniFileEncryption.Decrypt(cipher)}");
            return 0;
        }
    }
}
