/*
 * Checks the CryptoService round trip for each Encrypt/Decrypt overload and for the CryptoContext
 * form. It also checks that a changed salt or flag does not recover the clear text.
 */
using GaldaLor.DataProtection.Common.Utils.Cryptography;
using System.Security.Cryptography;

namespace GaldaLor.DataProtection.Common.Utils.Tests
{
    public class CryptoServiceTests
    {
        private readonly ICryptoService crypto = CryptoFactory.Create();

        [Fact]
        public void EveryOverloadDecryptsWhatItEncrypted()
        {
            Assert.Equal("secret", crypto.Decrypt(crypto.Encrypt("secret")));
            Assert.Equal("secret", crypto.Decrypt(crypto.Encrypt("secret", true), true));
            Assert.Equal("secret", crypto.Decrypt(crypto.Encrypt("secret", "salt"), "salt"));
            Assert.Equal("secret", crypto.Decrypt(crypto.Encrypt("secret", "salt", true), "salt", true));

            var context = new CryptoContext { Text = "secret", Salt = "salt", Iterations = CryptoIterations.V2 };
            // The cipher replaces Text, so Decrypt reads it back using the same Salt and
            // Iterations held in the context.
            context.Text = crypto.Encrypt(context);
            Assert.Equal("secret", crypto.Decrypt(context));
        }

        [Fact]
        public void AnotherSaltOrKeySizeDoesNotGiveTheClearTextBack()
        {
            string cipher = crypto.Encrypt("secret", "salt", true);

            // Two encryptions of the same input must differ, so each call is expected to add
            // randomness to its output.
            Assert.NotEqual(cipher, crypto.Encrypt("secret", "salt", true));
            // A mismatched salt or flag may either throw CryptographicException or decrypt to some
            // other text. Both outcomes pass; only getting the clear text back fails.
            foreach (var decrypt in new Func<string>[] { () => crypto.Decrypt(cipher, "other", true), () => crypto.Decrypt(cipher, "salt", false) })
            {
                try
                {
                    Assert.NotEqual("secret", decrypt());
                }
                catch (CryptographicException)
                {
                }
            }
        }
    }
}
