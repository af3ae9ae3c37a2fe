/*
 * Encrypts a string by UTF-8 encoding it, RSA-encrypting the bytes with PKCS#1 v1.5 padding, and
 * returning the ciphertext as Base64 text. The key is the server's RSA public key as RSA key XML.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace VelteTo.Utility {
    public class EncryptionHelper {
        string _encryptionKey;
        RSACryptoServiceProvider _csp;

        public EncryptionHelper(string encryptionKey) {
            _encryptionKey = encryptionKey;
            _csp = new RSACryptoServiceProvider();
            _csp.FromXmlString(encryptionKey);
        }

        public string Encrypt(string plaintext) {
            byte[] dataToEncrypt = Encoding.UTF8.GetBytes(plaintext);

            var encryptedBytes = _csp.Encrypt(dataToEncrypt, RSAEncryptionPadding.Pkcs1);
            return Convert.ToBase64String(encryptedBytes);
        }
    }
}
