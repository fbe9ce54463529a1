namespace GaldaLor.DataProtection.Common.Utils.Cryptography
{
    /// <summary>
    /// The numbers are iteration counts; V1 uses 10000 and V2 uses 64.
    /// </summary>
    public enum CryptoIterations
    {
        V1 = 10000,
        V2 = 64
    }

    /// <summary>
    /// The bool overloads let the caller choose a 128-bit key, and the salt overloads add a
    /// per-value salt.
    /// </summary>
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
}
