/*
 * Appends and checks HMAC-SHA256 tags. AddHash puts the 32-byte tag after the message. RemoveHash
 * takes the last 32 bytes off, recomputes the tag over the rest, and returns the rest only when
 * the two tags match.
 */
using System;
using System.Security.Cryptography;

namespace CryptoService
{
    static class SimpleHMACSHA256
    {
        internal static byte[] AddHash(byte[] message, byte[] authKey)
        {
            // Prepare crypto classes
            using var hmac = new HMACSHA256(authKey);
            // Generate Hash
            byte[] hash = hmac.ComputeHash(message);
            // Add hash to the end
            var output = new byte[message.Length + hash.Length];
            //add message
            Array.Copy(message, 0, output, 0, message.Length);
            //add hash
            Array.Copy(hash, 0, output, message.Length, hash.Length);
            return output;
        }

        internal static byte[] RemoveHash(byte[] message, byte[] authKey)
        {
            // Verify crypto classes
            using var hmac = new HMACSHA256(authKey);
            // Split Hash
            byte[] hashCheck = new byte[hmac.HashSize / 8];
            // Split Message
            Array.Copy(message, message.Length - hashCheck.Length, hashCheck, 0, hashCheck.Length);
            // HashSize is in bits, so the tag is 32 bytes. A message shorter than that has already
            // made the copy above throw ArgumentOutOfRangeException.
            byte[] embeddedMessage = new byte[message.Length - hashCheck.Length];
            Array.Copy(message, 0, embeddedMessage, 0, message.Length - hashCheck.Length);
            // Create Original Hash
            byte[] originalHash = hmac.ComputeHash(embeddedMessage);
            // Compare Hashes
            int diff = hashCheck.Length ^ originalHash.Length;
            // Every byte is compared without an early exit, so the loop's time does not depend on
            // where the first difference is.
            for (int i = 0; i < hashCheck.Length && i < originalHash.Length; i++)
                diff |= hashCheck[i] ^ originalHash[i];
            // A mismatch returns null rather than throwing, so callers must check for null.
            return diff == 0 ? embeddedMessage : null;
        }
    }
}
