/*
 * Encrypts a string into a file and decrypts it back with DES, deriving both the key and the IV
 * from the password's ASCII bytes; Write and Read must be given the same password.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace evdaro.Licensing
{
    public class License
    {
        public static string Read(string filename, string password)
        {
            #region Read From File

            FileStream fStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            DESCryptoServiceProvider crypto = new DESCryptoServiceProvider();
            // DES takes an 8-byte key and an 8-byte IV, so the password must be exactly 8 ASCII
            // characters, or setting Key throws.
            crypto.Key = Encoding.ASCII.GetBytes(password);
            crypto.IV = Encoding.ASCII.GetBytes(password);
            StreamReader sReader = new StreamReader(new CryptoStream(fStream, crypto.CreateDecryptor(), CryptoStreamMode.Read));
            string result = sReader.ReadToEnd();
            sReader.Close();
            fStream.Close();

            return result;

            #endregion Read From File
        }

        public static void Write(string filename, string password, string data)
        {
            #region Write to File

            FileStream fStream = new FileStream(filename, System.IO.FileMode.Create, FileAccess.Write);
            DESCryptoServiceProvider crypto = new DESCryptoServiceProvider();
            crypto.Key = Encoding.ASCII.GetBytes(password);
            crypto.IV = Encoding.ASCII.GetBytes(password);
            CryptoStream cStream = new CryptoStream(fStream, crypto.CreateEncryptor(), CryptoStreamMode.Write);
            // ASCII encoding turns characters outside 0–127 into '?', so such text does not come
            // back unchanged from Read.
            byte[] bytes = Encoding.ASCII.GetBytes(data);
            cStream.Write(bytes, 0, bytes.Length);
            // Closing the CryptoStream writes the final padded block, so it must happen before the
            // file stream is closed.
            cStream.Close();
            fStream.Close();

            #endregion Write to File
        }
    }
}
