/*
 * Encrypts a message with a password into one byte package. The string overload turns text into
 * ASCII bytes. The byte overload derives two 32-byte keys from the password through KeyGenerator,
 * each with its own random salt. EncryptAES then uses SimpleAES for the cipher text and IV and
 * SimpleHMACSHA256 for the tag. The two salts travel unencrypted at the front of the package, so a
 * reader needs the password and this layout to rebuild both keys.
 */
using System;
using System.Text;

namespace CryptoService
{
    public static class Encrypt
    {
        public static byte[] EncryptWithPassword(string secretMessage, string password)
        {
            if (String.IsNullOrEmpty(secretMessage))
                throw new ArgumentException("Secret Message Required!", "secretMessage");
            //encode to bytes
            var message = Encoding.ASCII.GetBytes(secretMessage);
            //get encrypted bytes
            return EncryptWithPassword(message, password);
        }

        public static byte[] EncryptWithPassword(byte[] secretMessage, string password)
        {
            if (secretMessage == null || secretMessage.Length == 0)
                throw new ArgumentException("Secret Message Required!", "secretMessage");

            //generate keys:
            var (cryptKey, cryptSalt) = KeyGenerator.NewKey(password, SimpleAES.KeyBitSize / 8);
            var (authKey, authSalt) = KeyGenerator.NewKey(password, SimpleAES.KeyBitSize / 8);

            // With 8-byte salts this is 16 bytes: the crypt salt at 0–7 and the auth salt at 8–15.
            var salt = new byte[cryptSalt.Length + authSalt.Length];
            Array.Copy(cryptSalt, 0, salt, 0, cryptSalt.Length);
            Array.Copy(authSalt, 0, salt, cryptSalt.Length, authSalt.Length);

            return EncryptAES(secretMessage, cryptKey, authKey, salt);
        }

        public static byte[] EncryptAES(byte[] secretMessage, byte[] cryptKey, byte[] authKey, byte[] payload = null)
        {
            //User Error Checks
            if (cryptKey == null || cryptKey.Length != SimpleAES.KeyBitSize / 8)
                throw new ArgumentException($"Key needs to be {SimpleAES.KeyBitSize} bit!", "cryptKey");

            if (authKey == null || authKey.Length != SimpleAES.KeyBitSize / 8)
                throw new ArgumentException($"Key needs to be {SimpleAES.KeyBitSize} bit!", "authKey");

            if (secretMessage == null || secretMessage.Length < 1)
                throw new ArgumentException("Secret Message Required!", "secretMessage");

            // A null payload becomes empty, so the package then starts directly with the cipher
            // text.
            payload = payload ?? new byte[] { };

            var (encryptedMessage, iv) = SimpleAES.Encrypt(secretMessage, cryptKey);
            var encryptedMessageWithIv = new byte[encryptedMessage.Length + iv.Length];
            Array.Copy(encryptedMessage, 0, encryptedMessageWithIv, 0, encryptedMessage.Length);
            Array.Copy(iv, 0, encryptedMessageWithIv, encryptedMessage.Length, iv.Length);

            // The HMAC covers only the cipher text and the IV; the payload placed ahead of them is
            // not part of the hashed bytes.
            var authenticatedEncryptedMessage = SimpleHMACSHA256.AddHash(encryptedMessageWithIv, authKey);

            // Final Package: [payload] [encrypted message] [iv] [hash]
            var output = new byte[payload.Length + authenticatedEncryptedMessage.Length];
            //add payload
            Array.Copy(payload, 0, output, 0, payload.Length);
            //add message + iv + hash
            Array.Copy(authenticatedEncryptedMessage, 0, output, payload.Length, authenticatedEncryptedMessage.Length);
            // Example: a 5-byte message pads to 16 cipher bytes, then a 16-byte IV, a 32-byte hash
            // and the 16-byte salt payload are added, giving 80 bytes.
            return output;
        }
    }
}
