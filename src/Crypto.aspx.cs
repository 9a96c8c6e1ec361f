using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Security.Cryptography;

namespace FormularioRegistro1
{
    public partial class Crypto : System.Web.UI.Page
    {
        /// <summary>
        /// The page has no markup behavior of its own; it serves as the host for the static AES
        /// helpers used by the registration forms.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        // Salt for key derivation: change this to an unpredictable pseudorandom number 
        // at time of publication of production code. Keep the salt secret.
        private static byte[] _salt = (new List<byte> { 0, 0, 0, 0, 0, 0, 0, 0 }).ToArray();

        /// <summary>
        /// Encrypts the plainText input string using a Rijndael/AES (256 bit) encryption 
        /// scheme with the supplied password. Returns Base64-encoded ciphertext, which can then be decrypted
        /// with DecryptStringAES() using the same password.
        /// </summary>
        /// <param name="plainText">Text to be encrypted</param>
        /// <param name="sharedSecret">A password used to encrypt </param>
        /// <exception cref="System.ArgumentNullException">Thrown when Plaintext 
        /// or sharedKey is null or empty</exception>
        public static string EncryptStringAES(string plainText, string sharedSecret)
        {
            // Empty input is rejected with ArgumentNullException, the same as null, so an empty
            // string cannot round-trip.
            if (string.IsNullOrEmpty(plainText))
            {
                throw new ArgumentNullException("plainText");
            }

            if (string.IsNullOrEmpty(sharedSecret))
            {
                throw new ArgumentNullException("sharedSecret");
            }

            string outStr = null;                   // Encrypted string to return
            RijndaelManaged aesAlg = null;          // RijndaelManaged object used to encrypt the data.

            try
            {
                // Generate a Key based on a Password and Salt. Produces much better Keys than GetBytes alone
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt);

                // Create a RijndaelManaged object
                aesAlg = new RijndaelManaged();
                // RijndaelManaged defaults to a 256-bit key, so this takes 256 / 8 = 32 bytes from
                // the derived stream. Decryption must build Rfc2898DeriveBytes the same way and
                // take the same count, or the keys differ.
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    // prepend the IV
                    msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, sizeof(int));
                    // Output layout is a 4-byte length in BitConverter byte order, then the IV,
                    // then the ciphertext. With the default 128-bit block that is 4 + 16 = 20
                    // bytes before the ciphertext. ReadByteArray reads exactly this prefix. A new
                    // instance gets a random IV, so equal inputs give different outputs.
                    msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                    }
                    // This must run after the CryptoStream is disposed, because disposing writes
                    // the final padded block. MemoryStream.ToArray still works after the stream
                    // has been closed.
                    outStr = Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
            finally
            {
                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                {
                    // This runs even when encryption throws, so the key held by the algorithm
                    // object is cleared on every path.
                    aesAlg.Clear();
                }
            }

            // Return the encrypted bytes from the memory stream.
            return outStr;
        }


        /// <summary>
        /// Decrypts a base64-encoded ciphertext string using a password (that used to encrypt)
        /// </summary>
        /// <param name="cipherText">Base64-encoded ciphertext</param>
        /// <param name="sharedSecret">A password used to decrypt</param>
        /// <exception cref="System.ArgumentNullException">Thrown when CipherText 
        /// or sharedKey is null or empty></exception>
        public static string DecryptStringAES(string cipherText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                throw new ArgumentNullException("cipherText");
            }

            if (string.IsNullOrEmpty(sharedSecret))
            {
                throw new ArgumentNullException("sharedSecret");
            }

            // Declare the RijndaelManaged object
            RijndaelManaged aesAlg = null;

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;
            // A FormatException from malformed Base64, or a CryptographicException from a wrong
            // password or damaged data, reaches the caller. The finally block only clears the
            // algorithm.
            try
            {
                // generate the key from the shared secret and the salt
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt);

                // Get raw ciphertext
                byte[] bytes = Convert.FromBase64String(cipherText);

                // Create the streams used for decryption
                using (MemoryStream msDecrypt = new MemoryStream(bytes))
                {
                    // Create a RijndaelManaged object
                    aesAlg = new RijndaelManaged();
                    aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);

                    // This must come before the decryptor is created. Reading the prefix leaves
                    // msDecrypt at the first ciphertext byte, which is where the CryptoStream
                    // starts reading.
                    aesAlg.IV = ReadByteArray(msDecrypt);

                    // Create a decryptor to perform the stream transform.
                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            finally
            {
                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                {
                    aesAlg.Clear();
                }
            }
            return plaintext;
        }

        /// <summary>
        /// Reads a byte array from a stream, starting with an int containing the length of the array
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static byte[] ReadByteArray(Stream s)
        {
            byte[] rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException("Stream did not contain properly formatted byte array");
            }

            // The prefix must be in the same byte order as on the encrypting machine. A negative
            // value makes this allocation throw.
            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            // MemoryStream returns everything available in one Read, so a short count here means
            // the input was truncated.
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException("Did not read byte array properly");
            }

            return buffer;
        }

    }
}
