/*
 * Encrypts and decrypts strings with a password. The text becomes UTF-16 bytes, and a 16-byte key
 * and a 16-byte IV are derived from the password with PBKDF2 (Rfc2898DeriveBytes). Rijndael then
 * transforms the bytes through a CryptoStream into a memory buffer, and the result travels as
 * Base64. Decrypt reverses each step, so it recovers only text that Encrypt produced with the same
 * password.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace evdaro.Encryption {
    public static class Encryption {
        private static byte[] Encrypt(byte[] inputData,byte[] pwd,byte[] value) {
            MemoryStream ms = new MemoryStream();
            Rijndael encrypt = Rijndael.Create();
            encrypt.Key = pwd;
	
            encrypt.IV = value;
            CryptoStream cs = new CryptoStream(ms,encrypt.CreateEncryptor(),CryptoStreamMode.Write);
            cs.Write(inputData,0,inputData.Length);
            // Closing the CryptoStream flushes the final padded block, so the buffer is complete
            // only after this call.
            cs.Close();
            return ms.ToArray();
        }

        public static string Encrypt(string inputData,string pwd) {
            byte[] temp = UnicodeEncoding.Unicode.GetBytes(inputData);
            Rfc2898DeriveBytes getPwd = new Rfc2898DeriveBytes(pwd,new byte[] { 0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00 });
            // Both GetBytes calls go to the same instance and return successive bytes, so the key
            // (evaluated first) and the IV differ while staying reproducible from the password.
            return Convert.ToBase64String(Encrypt(temp,getPwd.GetBytes(16),getPwd.GetBytes(16)));
        }

        private static byte[] Decrypt(byte[] outputData,byte[] pwd,byte[] value) {
            MemoryStream ms = new MemoryStream();
            Rijndael decrypt = Rijndael.Create();
            decrypt.Key = pwd;
            decrypt.IV = value;
            CryptoStream cs = new CryptoStream(ms,decrypt.CreateDecryptor(),CryptoStreamMode.Write);
            cs.Write(outputData,0,outputData.Length);
            cs.Close();
            return ms.ToArray();
        }

        public static string Decrypt(string str,string pwd) {
            byte[] temp = Convert.FromBase64String(str);
            // The salt and the order of the GetBytes calls must match Encrypt exactly, or the key
            // and IV will not reproduce.
            Rfc2898DeriveBytes getPwd = new Rfc2898DeriveBytes(pwd,new byte[] { 0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00 });
            byte[] t = Decrypt(temp,getPwd.GetBytes(16),getPwd.GetBytes(16));
            return UnicodeEncoding.Unicode.GetString(t);
        }
    }
}
