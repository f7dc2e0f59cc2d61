/*
 * Wraps AES with 256-bit keys in CBC mode with PKCS7 padding. Encrypt makes a fresh random IV on
 * every call and returns it beside the cipher text. Decrypt needs that same IV and key. Both push
 * bytes through a CryptoStream into a MemoryStream.
 */
using System.IO;
using System.Security.Cryptography;

namespace CryptoService
{
    static class SimpleAES
    {
        public static readonly int KeyBitSize = 256;
        public static readonly int BlockBitSize = 128;
        /// <summary>
        /// Decrypt names CBC and PKCS7 itself instead of reading these fields, so both places must
        /// stay in step.
        /// </summary>
        public static readonly CipherMode CipherMode = CipherMode.CBC; //DONT CHANGE THIS IS COMPATIBILITY CRITICAL
        public static readonly PaddingMode PaddingMode = PaddingMode.PKCS7;

        internal static (byte[] encryptedMessage, byte[] iv) Encrypt(byte[] secretMessage, byte[] cryptKey)
        {
            using (var aes = new AesManaged
            {
                KeySize = KeyBitSize,
                BlockSize = BlockBitSize,
                Mode = CipherMode,
                Padding = PaddingMode
            })
            {

                //Set IV - Randomized here as opposed to null/incremental/static vector
                aes.GenerateIV();

                using (var encryptor = aes.CreateEncryptor(cryptKey, aes.IV))
                using (var encryptedStream = new MemoryStream())
                {
                    using (var encryptWriter = new BinaryWriter(new CryptoStream(encryptedStream, encryptor, CryptoStreamMode.Write)))
                    {
                        // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix.
                        encryptWriter.Write(secretMessage);
                    }

                    // The bytes are read only after the inner using has disposed the CryptoStream,
                    // which writes the final padded block. MemoryStream.ToArray still works on the
                    // closed stream.
                    return (encryptedStream.ToArray(), aes.IV);
                }
            }
        }

        internal static byte[] Decrypt(byte[] encryptedMessage, byte[] cryptKey, byte[] iv)
        {
            using (var aes = new AesManaged
            {
                KeySize = KeyBitSize,
                BlockSize = BlockBitSize,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7
            })
            {

                // The IV must be the 16 bytes that Encrypt returned with this cipher text.
                using (var decryptor = aes.CreateDecryptor(cryptKey, iv))
                using (var decryptedStream = new MemoryStream())
                {
                    using (var decryptWriter = new BinaryWriter(new CryptoStream(decryptedStream, decryptor, CryptoStreamMode.Write)))
                    {
                        decryptWriter.Write(encryptedMessage);
                    }

                    // PKCS7 padding is stripped when the CryptoStream is disposed. Invalid padding
                    // at that point raises a CryptographicException.
                    return decryptedStream.ToArray();
                }
            }
        }
    }
}
