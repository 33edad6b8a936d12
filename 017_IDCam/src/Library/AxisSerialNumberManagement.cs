/*
 * Loads a list of serial-number entries from an encrypted text file and checks a serial number
 * against that list. FromEncryptedFile decrypts the whole file with the class-wide key, splits it
 * into lines and hands each non-blank trimmed line to FromLine. FromLine turns one line into an
 * entry. The caller keeps the resulting list and passes it to SerialNumberIsValid for each lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using evdaro.Dongle;
using evdaro.Encryption;
using System.IO;

namespace IDCam.Library
{
    public class AxisSerialNumberManagement
    {
        static string encryptionKey = @"ENCRYPTION_KEY_PLACEHOLDER";

        public string SerialNumber { get; set; }
        public string Description { get; set; }

        internal static AxisSerialNumberManagement FromLine(string line)
        {
            var item = new AxisSerialNumberManagement();
            // Empty entries are removed, so "A\t\tB" gives ["A","B"]; a field that is absent stays
            // null.
            var arr = line.Split(new string[] { "\t" },StringSplitOptions.RemoveEmptyEntries);
            
            if (arr.Length >= 1)
            {
                item.SerialNumber = arr[0];
            }

            if (arr.Length >= 2)
            {
                item.Description = arr[1];
            }             

            return item;
        }

        internal static List<AxisSerialNumberManagement> FromEncryptedFile(string filename)
        {
            var serialNumbers = new List<AxisSerialNumberManagement>();

            try
            {
                // A read or decrypt failure, or any other exception, is only written to the
                // console, so the caller gets an empty or partly filled list and never an
                // exception.
                var contents = File.ReadAllText(filename);
                var c = Encryption.Decrypt(contents, encryptionKey);

                // Splitting on "\n" alone leaves a trailing "\r" on Windows line endings, and the
                // Trim below removes it.
                foreach (var line in c.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        serialNumbers.Add(FromLine(line.Trim()));
                    }
                }
            }
            catch (Exception excp)
            {
                Console.WriteLine(excp.Message);
            }
            return serialNumbers;
        }

        internal static bool SerialNumberIsValid( string serialNumber, List<AxisSerialNumberManagement> serialNumbers)
        {             
            // The match is exact and case-sensitive, so "ab12" does not match "AB12".
            var item = serialNumbers.FirstOrDefault(s => s.SerialNumber == serialNumber);
            return item != null;
        }

        public override string ToString()
        {
            return SerialNumber + " -> " + Description;
        }

    }
}
