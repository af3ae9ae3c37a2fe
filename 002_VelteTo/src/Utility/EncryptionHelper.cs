/*
 * Encrypts a string by UTF-8 encoding it, RSA-encrypting the bytes with PKCS#1 v1.5 padding, and
 * returning the ciphertext as Base64 text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace VelteTo.Utility {
    public class EncryptionHelper {
        string _encryptionKey;
        RSACryptoServiceProvider _csp;

        public string Encrypt(string plaintext) {
            byte[] dataToEncrypt = Encoding.UTF8.GetBytes(plaintext);

            var encryptedBytes = _csp.Encrypt(dataToEncrypt, RSAEncryptionPadding.Pkcs1);
            return Convert.ToBase64String(encryptedBytes);
        }
    }
}
