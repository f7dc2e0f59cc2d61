using System;

namespace CryptoService {
    public static class Decrypt
    {
        /// <summary>
        /// Message layout: crypt salt, then auth salt, then the tagged ciphertext. Each key is
        /// derived from the password and its own salt.
        /// </summary>
        public static string DecryptWithPassword (byte[] encryptedMessage, string password) {
            if (encryptedMessage == null || encryptedMessage.Length == 0) {
                throw new ArgumentException("Encrypted Message Required!", "encryptedMessage");
            }

            byte[] cryptSalt = new byte[CryptoService.KeyGenerator.SaltByteSize];
            byte[] authSalt = new byte[CryptoService.KeyGenerator.SaltByteSize];

            //Grab Salt from Front of encrypted message
            byte[] cipherText = new byte[encryptedMessage.Length - cryptSalt.Length - authSalt.Length];
            Array.Copy(encryptedMessage, 0, cryptSalt, 0, cryptSalt.Length);
            Array.Copy(encryptedMessage, cryptSalt.Length, authSalt, 0, authSalt.Length);

            Array.Copy(encryptedMessage, cryptSalt.Length + authSalt.Length, cipherText, 0, cipherText.Length);

            //Generate crypt and auth keys using salt and associated password
            byte[] cryptKey = KeyGenerator.GetKey(password, cryptSalt, CryptoService.SimpleAES.KeyBitSize / 8);
            byte[] authKey = KeyGenerator.GetKey(password, authSalt, CryptoService.SimpleAES.KeyBitSize / 8);
            //Decrypt the message
            var decrypted = DecryptAES(cipherText, cryptKey, authKey);
            // A failed authentication returns an empty string, the same result as an empty
            // plaintext.
            if (decrypted == null || decrypted.Length == 0) {
                return "";
            }
            // Decoded as ASCII, so non-ASCII bytes turn into '?'.
            return System.Text.Encoding.ASCII.GetString(decrypted);
        }

        /// <summary>
        /// Verify HMAC tag with constant time comparison, decrypt message with AES CTR using given keys, and IV in tag suffix.
        /// </summary>
        /// <param name="taggedEncryptedMessage">AES encrypted plain text with the HMAC and IV appended.</param>
        /// <param name="cryptKey">Symmetric key needs to be 256bit for AES 256.</param>
        /// <param name="authKey">Non-NULL for authenticity and integrity, 256bit.</param>
        /// <returns>Decrypted message</returns>
        public static byte[] DecryptAES(byte [] taggedEncryptedMessage, byte[] cryptKey, byte[] authKey)
        {
            if (cryptKey == null || cryptKey.Length != CryptoService.SimpleAES.KeyBitSize / 8) {
                throw new ArgumentException(String.Format("CryptKey needs to be {0} bit!", CryptoService.SimpleAES.KeyBitSize), "cryptKey");
            }

            if (authKey == null || authKey.Length != CryptoService.SimpleAES.KeyBitSize / 8) {
                throw new ArgumentException(String.Format("AuthKey needs to be {0} bit!", CryptoService.SimpleAES.KeyBitSize), "authKey");
            }

            if (taggedEncryptedMessage == null || taggedEncryptedMessage.Length == 0) {
                throw new ArgumentException("Encrypted Message Required!", "encryptedMessage");
            }

            // The HMAC is checked before decrypting; a null or empty result means the tag did not
            // match.
            var cipherText = SimpleHMACSHA256.RemoveHash(taggedEncryptedMessage, authKey);
            if (cipherText == null || cipherText.Length == 0) {
                return null;//Null return value means Authentication Failed!
            }
            //Grab IV from message
            var iv = new byte[CryptoService.SimpleAES.BlockBitSize / 8];
            Array.Copy(cipherText, cipherText.Length - iv.Length, iv, 0, iv.Length);
            var strippedCipherText = new byte[cipherText.Length - iv.Length];
            Array.Copy(cipherText, 0, strippedCipherText, 0, strippedCipherText.Length);
            return CryptoService.SimpleAES.Decrypt(strippedCipherText, cryptKey, iv);
        }
    }
}
