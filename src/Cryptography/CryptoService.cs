/*
 * Encrypts and decrypts strings with AES in CBC mode. Every Encrypt and Decrypt overload packs its
 * arguments into a CryptoContext and passes it to the method that takes a context. That method
 * derives the key from the context through DeriveKey. Decryption succeeds only when salt, key size
 * and iteration count match those used to encrypt. CryptoFactory hands callers a default
 * implementation.
 */
using System.Security.Cryptography;
using System.Text;

namespace GaldaLor.DataProtection.Common.Utils.Cryptography
{
    /// <summary>
    /// Each value is passed directly as the PBKDF2 iteration count; text encrypted under one value
    /// must be decrypted under the same one.
    /// </summary>
    public enum CryptoIterations
    {
        V1 = 10000,
        V2 = 64
    }

    public interface ICryptoService
    {
        string Decrypt(string text, string salt);
        string Decrypt(string text, string salt, bool use128BitKey);
        string Decrypt(string text);
        string Decrypt(string text, bool use128BitKey);
        string Decrypt(CryptoContext context);
        string Encrypt(string text);
        string Encrypt(string text, bool use128BitKey);
        string Encrypt(string text, string salt);
        string Encrypt(string text, string salt, bool use128BitKey);
        string Encrypt(CryptoContext context);
    }

    /// <summary>
    /// What to encrypt or decrypt, and how; V1 iterations unless set.
    /// </summary>
    public class CryptoContext
    {
        public string Text { get; set; } = "";
        /// <summary>
        /// A null Salt falls back to DefaultSalt in DeriveKey.
        /// </summary>
        public string? Salt { get; set; }
        /// <summary>
        /// True gives a 16-byte (AES-128) key, false a 32-byte (AES-256) key.
        /// </summary>
        public bool Use128BitKey { get; set; }
        public CryptoIterations Iterations { get; set; } = CryptoIterations.V1;
    }

    /// <summary>
    /// AES with a key derived by PBKDF2 (SHA-256) from the service's passphrase and the salt; the
    /// random IV is stored in front of the cipher text and the whole is Base64.
    /// </summary>
    public class CryptoService : ICryptoService
    {
        private const string Passphrase = "GaldaLor.DataProtection.Common.Utils.CryptoService";
        private const string DefaultSalt = "GaldaLor.DataProtection";
        /// <summary>
        /// This is the AES block size in bytes. Decrypt takes the first 16 decoded bytes as the IV
        /// and the rest as cipher text.
        /// </summary>
        private const int IvLength = 16;

        public string Decrypt(string text, string salt)
        {
            return Decrypt(new CryptoContext { Text = text, Salt = salt });
        }

        public string Decrypt(string text, string salt, bool use128BitKey)
        {
            return Decrypt(new CryptoContext { Text = text, Salt = salt, Use128BitKey = use128BitKey });
        }

        public string Decrypt(string text)
        {
            return Decrypt(new CryptoContext { Text = text });
        }

        public string Decrypt(string text, bool use128BitKey)
        {
            return Decrypt(new CryptoContext { Text = text, Use128BitKey = use128BitKey });
        }

        public string Decrypt(CryptoContext context)
        {
            // The input must be valid Base64 holding at least 16 bytes, or this throws. A wrong
            // key typically fails the padding check and throws.
            byte[] data = Convert.FromBase64String(context.Text);
            using var aes = Aes.Create();
            aes.Key = DeriveKey(context);

            // For 48 decoded bytes, bytes 0–15 are the IV and bytes 16–47 are two cipher blocks.
            // The decrypted bytes are read as UTF-8.
            return Encoding.UTF8.GetString(aes.DecryptCbc(data[IvLength..], data[..IvLength]));
        }

        public string Encrypt(string text)
        {
            return Encrypt(new CryptoContext { Text = text });
        }

        public string Encrypt(string text, bool use128BitKey)
        {
            return Encrypt(new CryptoContext { Text = text, Use128BitKey = use128BitKey });
        }

        public string Encrypt(string text, string salt)
        {
            return Encrypt(new CryptoContext { Text = text, Salt = salt });
        }

        public string Encrypt(string text, string salt, bool use128BitKey)
        {
            return Encrypt(new CryptoContext { Text = text, Salt = salt, Use128BitKey = use128BitKey });
        }

        public string Encrypt(CryptoContext context)
        {
            using var aes = Aes.Create();
            aes.Key = DeriveKey(context);
            // Aes.Create supplies a fresh random IV, so the same text encrypts differently each
            // time. With the default PKCS7 padding, a 5-byte text fills one 16-byte block, giving
            // 32 bytes and 44 Base64 characters.
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(context.Text), aes.IV);

            return Convert.ToBase64String([.. aes.IV, .. cipher]);
        }

        private static byte[] DeriveKey(CryptoContext context)
        {
            byte[] salt = Encoding.UTF8.GetBytes(context.Salt ?? DefaultSalt);

            // Identical passphrase, salt, iterations and length always give the same key, which is
            // what lets Decrypt rebuild the key Encrypt used.
            return Rfc2898DeriveBytes.Pbkdf2(Passphrase, salt, (int)context.Iterations, HashAlgorithmName.SHA256, context.Use128BitKey ? 16 : 32);
        }
    }

    public static class CryptoFactory
    {
        /// <summary>
        /// Returns a new instance on each call; CryptoService keeps no state between calls, so any
        /// instance gives the same results.
        /// </summary>
        public static ICryptoService Create()
        {
            return new CryptoService();
        }
    }
}
