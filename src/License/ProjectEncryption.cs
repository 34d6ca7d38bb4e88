/*
 * Encrypts a string with AES into a caller-supplied stream and decrypts such bytes back, starting
 * at a given offset so other data can precede the ciphertext. Both directions use the same fixed
 * key and an IV that is computed once and cached in a static field, so data encrypted in one run
 * decrypts in another.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RALRAREX.Application.License
{
    static class ProjectEncryption
    {
        private static byte[] mKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static byte[] mIV;

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            // The IV is built on first use and sized from the algorithm's default IV length, then
            // reused for every later instance.
            if (mIV == null)
            {
                mIV = new byte[aes.IV.Length];
                mIV[0] = 0x71;
                for (int n = 1; n < mIV.Length; n++)
                    mIV[n] = (byte)((mIV[n] * 3) + n);
            }
            aes.Key = mKey;
            aes.IV = mIV;
            return aes;
        }

        public static void EncryptStringToBytes_Aes(string plainText, Stream outputStream)
        {
            // Null or empty text writes nothing, and the stream is left unchanged.
            if (plainText == null || plainText.Length <= 0)
                return;

            using (Aes aesAlg = CreateAes())
            {
                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                // Disposing the CryptoStream flushes the final padded block and also closes
                // outputStream, so the caller cannot write to it afterwards.
                using (var csEncrypt = new CryptoStream(outputStream, encryptor, CryptoStreamMode.Write))
                {
                    using (var swEncrypt = new StreamWriter(csEncrypt, new UTF8Encoding(false)))
                    {
                        swEncrypt.Write(plainText);
                    }
                }
            }
        }

        public static string DecryptStringFromBytes_Aes(byte[] cipherText, int startOffset)
        {
            // An offset at or beyond the end of the array returns an empty string instead of
            // throwing.
            if (cipherText == null || cipherText.Length <= startOffset)
                return "";

            // Create an Aes object
            // with the specified key and IV.
            using (Aes aesAlg = CreateAes())
            {
                // Create a decryptor to perform the stream transform.
                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (var msDecrypt = new MemoryStream(cipherText, startOffset, cipherText.Length - startOffset))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt, Encoding.UTF8))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }
    }
}
