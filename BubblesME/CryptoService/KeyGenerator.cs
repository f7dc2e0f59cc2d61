using System.Security.Cryptography;

namespace CryptoService
{
    static class KeyGenerator
    {
        public static readonly int Iterations = 1000; //Changing this will make the keys incompatible with apps built using older versions
        public static readonly int SaltByteSize = 8; //Changing this will make the keys incompatible with apps built using older versions

        /// <summary>
        /// Generates a fresh random salt of SaltByteSize bytes on each call. The returned salt must
        /// be stored, or the key cannot be derived again.
        /// </summary>
        internal static (byte[] key, byte[] salt) NewKey(string password, int keyByteSize)
        {
            using (var deriveBytes = new Rfc2898DeriveBytes(password, SaltByteSize, Iterations))
            {
                return (deriveBytes.GetBytes(keyByteSize), deriveBytes.Salt);
            }
        }

        /// <summary>
        /// Rebuilds the same key as NewKey when given the same password, salt and size. Iterations
        /// must match the value used when encrypting.
        /// </summary>
        internal static byte[] GetKey(string password, byte[] salt, int keyByteSize)
        {
            using (var deriveBytes = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                return deriveBytes.GetBytes(keyByteSize);
            }
        }
    }
}
