/*
 * Reads license information from Matrix dongles through a native API, binding the same entry
 * points in MATRIX32.DLL and MATRIX64.DLL and choosing between them at runtime by process bitness.
 * The instance methods wrap dongle access in Init_MatrixAPI/Release_MatrixAPI, count the dongles
 * on the fixed port, and then fetch each dongle's memory through GetDeryptedData. That memory is
 * decoded as word 0 for license bits, words 1–2 for an expiry tick count and the words before word
 * 15 for the holder's name. MatrixEncryption is a separate managed two-word block cipher with a
 * four-word key.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace evdaro.Dongle
{
    /// <summary>
    /// Static members are thin native wrappers, while instance members combine them into license
    /// queries; instances hold no state of their own and use only the static port and usercode.
    /// </summary>
    public class Matrix
    {
        /// <summary>
        /// Length of the holder name in bytes. GetLicenseHolder reads licenseHolderChars/4 words
        /// ending at word 14, so values up to 60 keep the start index at 0 or above.
        /// </summary>
        public static int licenseHolderChars = 24;
        /// <summary>
        /// Passed as the Port argument to every native call made by the instance methods.
        /// </summary>
        private static short port = 0x55;
        /// <summary>
        /// Passed as UserCode to the serial-number, read and decrypt calls; the native side reports
        /// a mismatch as a negative return, which GetSerialNumber reports as a wrong usercode.
        /// </summary>
        private static int usercode = 0x3B7A1E;

        #region dll-Imports

        /// <summary>
        /// Each _32/_64 pair binds one EntryPoint in two DLLs. P/Invoke loads a DLL on the first
        /// call, so only the DLL that matches the process's bitness has to be present.
        /// </summary>
        [DllImport("MATRIX32.DLL", EntryPoint = "Init_MatrixAPI", CallingConvention = CallingConvention.StdCall)]
        public extern static short Init_MatrixAPI_32();

        [DllImport("MATRIX64.DLL", EntryPoint = "Init_MatrixAPI", CallingConvention = CallingConvention.StdCall)]
        public extern static short Init_MatrixAPI_64();

        [DllImport("MATRIX32.DLL", EntryPoint = "Release_MatrixAPI", CallingConvention=CallingConvention.StdCall)]
        public extern static short Release_MatrixAPI_32();

        [DllImport("MATRIX64.DLL", EntryPoint = "Release_MatrixAPI", CallingConvention = CallingConvention.StdCall)]
        public extern static short Release_MatrixAPI_64();

        [DllImport("MATRIX32.DLL", EntryPoint = "Dongle_Version", CallingConvention=CallingConvention.StdCall)]
        public extern static Int32 Dongle_Version_32(Int16 DngNr, Int16 Port);

        [DllImport("MATRIX64.DLL", EntryPoint = "Dongle_Version", CallingConvention = CallingConvention.StdCall)]
        public extern static Int32 Dongle_Version_64(Int16 DngNr, Int16 Port);

        [DllImport("MATRIX32.DLL", EntryPoint = "Dongle_MemSize", CallingConvention=CallingConvention.StdCall)]
        public extern static Int16 Dongle_MemSize_32(Int16 DngNr, Int16 Port);

        [DllImport("MATRIX64.DLL", EntryPoint = "Dongle_MemSize", CallingConvention = CallingConvention.StdCall)]
        public extern static Int16 Dongle_MemSize_64(Int16 DngNr, Int16 Port);

        [DllImport("MATRIX32.DLL", EntryPoint = "Dongle_Count", CallingConvention=CallingConvention.StdCall)]
        public extern static Int16 Dongle_Count_32(Int16 Port);

        [DllImport("MATRIX64.DLL", EntryPoint = "Dongle_Count", CallingConvention = CallingConvention.StdCall)]
        public extern static Int16 Dongle_Count_64(Int16 Port);

        [DllImport("MATRIX32.DLL", EntryPoint = "Dongle_ReadSerNr", CallingConvention = CallingConvention.StdCall)]
        public extern static Int32 Dongle_ReadSerNr_32(Int32 UserCode, Int16 DngNr, Int16 Port);

        [DllImport("MATRIX64.DLL", EntryPoint = "Dongle_ReadSerNr", CallingConvention = CallingConvention.StdCall)]
        public extern static Int32 Dongle_ReadSerNr_64(Int32 UserCode, Int16 DngNr, Int16 Port);

        /// <summary>
        /// Data must stay pinned for the call, so callers use a fixed block; GetDeryptedData passes
        /// Count as the number of Int32 words in the buffer.
        /// </summary>
        [DllImport("MATRIX32.DLL", EntryPoint = "Dongle_ReadData", CallingConvention=CallingConvention.StdCall)]
        public unsafe extern static Int16 Dongle_ReadData_32(Int32 UserCode, Int32* Data, Int16 Count, Int16 DngNr, Int16 Port);

        [DllImport("MATRIX64.DLL", EntryPoint = "Dongle_ReadData", CallingConvention = CallingConvention.StdCall)]
        public unsafe extern static Int16 Dongle_ReadData_64(Int32 UserCode, Int32* Data, Int16 Count, Int16 DngNr, Int16 Port);

        [DllImport("MATRIX32.DLL", EntryPoint = "Dongle_WriteData", CallingConvention = CallingConvention.StdCall)]
        public unsafe extern static Int16 Dongle_WriteData_32(Int32 UserCode, Int32* Data, Int16 Count, Int16 DngNr, Int16 Port);

        [DllImport("MATRIX64.DLL", EntryPoint = "Dongle_WriteData", CallingConvention = CallingConvention.StdCall)]
        public unsafe extern static Int16 Dongle_WriteData_64(Int32 UserCode, Int32* Data, Int16 Count, Int16 DngNr, Int16 Port);

        /// <summary>
        /// No length is passed; GetDeryptedData hands over the whole read buffer and takes the
        /// result from that same array afterwards.
        /// </summary>
        [DllImport("MATRIX32.DLL", EntryPoint = "Dongle_DecryptData", CallingConvention=CallingConvention.StdCall)]
        public unsafe extern static Int16 Dongle_DecryptData_32(Int32 UserCode, Int32* DataBlock, Int16 DngNr, Int16 Port);

        [DllImport("MATRIX64.DLL", EntryPoint = "Dongle_DecryptData", CallingConvention = CallingConvention.StdCall)]
        public unsafe extern static Int16 Dongle_DecryptData_64(Int32 UserCode, Int32* DataBlock, Int16 DngNr, Int16 Port);

        [DllImport("MATRIX32.DLL", EntryPoint = "Dongle_EncryptData", CallingConvention=CallingConvention.StdCall)]
        public unsafe extern static Int16 Dongle_EncryptData_32(Int32 UserCode, Int32* DataBlock, Int16 DngNr, Int16 Port);

        [DllImport("MATRIX64.DLL", EntryPoint = "Dongle_EncryptData", CallingConvention = CallingConvention.StdCall)]
        public unsafe extern static Int16 Dongle_EncryptData_64(Int32 UserCode, Int32* DataBlock, Int16 DngNr, Int16 Port);

        #endregion

        /// <summary>
        /// Each public wrapper from here on checks IsExecutedAsX64Process and forwards its
        /// arguments unchanged to the matching import, returning the native result as is.
        /// </summary>
        public static short Init_MatrixAPI()
        {
            if (IsExecutedAsX64Process())
            {
                return Init_MatrixAPI_64();
            }
            else
            {
                return Init_MatrixAPI_32();
            }
        }

        public static short Release_MatrixAPI()
        {
            if (IsExecutedAsX64Process())
            {
                return Release_MatrixAPI_64();
            }
            else
            {
                return Release_MatrixAPI_32();
            }
        }

        public static int Dongle_Version(short DngNr, short Port)
        {
            if (IsExecutedAsX64Process())
            {
                return Dongle_Version_64(DngNr, Port);
            }
            else
            {
                return Dongle_Version_32(DngNr, Port);
            }
        }

        public static short Dongle_MemSize(short DngNr, short Port)
        {
            if (IsExecutedAsX64Process())
            {
                return Dongle_MemSize_64(DngNr, Port);
            }
            else
            {
                return Dongle_MemSize_32(DngNr, Port);
            }
        }

        public static short Dongle_Count(short Port)
        {
            if (IsExecutedAsX64Process())
            {
                return Dongle_Count_64(Port);
            }
            else
            {
                return Dongle_Count_32(Port);
            }
        }

        public static int Dongle_ReadSerNr(int UserCode, short DngNr, short Port)
        {
            if (IsExecutedAsX64Process())
            {
                return Dongle_ReadSerNr_64(UserCode, DngNr, Port);
            }
            else
            {
                return Dongle_ReadSerNr_32(UserCode, DngNr, Port);
            }
        }

        public unsafe static short Dongle_ReadData(int UserCode, int* Data, short Count, short DngNr, short Port)
        {
            if(IsExecutedAsX64Process())
            {
                return Dongle_ReadData_64(UserCode, Data, Count, DngNr, Port);
            }
            else
            {
                return Dongle_ReadData_32(UserCode, Data, Count, DngNr, Port);
            }
        }

        public unsafe static short Dongle_WriteData(int UserCode, Int32* Data, short Count, short DngNr, short Port)
        {
            if (IsExecutedAsX64Process())
            {
                return Dongle_WriteData_64(UserCode, Data, Count, DngNr, Port);
            }
            else
            {
                return Dongle_WriteData_32(UserCode, Data, Count, DngNr, Port);
            }
        }

        public unsafe static short Dongle_DecryptData(int UserCode, Int32* DataBlock, short DngNr, short Port)
        {
            if(IsExecutedAsX64Process())
            {
                return Dongle_DecryptData_64(UserCode, DataBlock, DngNr, Port);
            }
            else
            {
                return Dongle_DecryptData_32(UserCode, DataBlock, DngNr, Port);
            }
        }

        public unsafe static short Dongle_EncryptData(int UserCode, Int32* DataBlock, short DngNr, short Port)
        {
            if (IsExecutedAsX64Process())
            {
                return Dongle_EncryptData_64(UserCode, DataBlock, DngNr, Port);
            }
            else
            {
                return Dongle_EncryptData_32(UserCode, DataBlock, DngNr, Port);
            }
        }

        /// <summary>
        /// A pointer size of 8 bytes means a 64-bit process; under a 32-bit process, including
        /// AnyCPU code with 32-bit preferred, the 32-bit DLL is used.
        /// </summary>
        public static bool IsExecutedAsX64Process()
        {
            return (IntPtr.Size == 8);
        }

        /// <summary>
        /// Returns the dongle's whole memory as Int32 words after the native decrypt. The caller
        /// must already have called Init_MatrixAPI; nr is 1-based, as passed by the loops below.
        /// </summary>
        unsafe private Int32[] GetDeryptedData(short nr)
        {
            Int16 DngNr = nr;
            Int16 MemSize = Dongle_MemSize(DngNr, port);

            // A size of 0 is the only value treated as failure here.
            if (MemSize == 0)
                throw new Exception("Unable to read available memory-size of dongle " + nr + ".");

            // Bytes become 32-bit words, e.g. MemSize 64 gives Count 16. A size of 1 to 3 gives
            // Count 0, and the &data[0] below then throws IndexOutOfRangeException.
            Int16 Count = (Int16)(MemSize / 4);
            Int32[] data = new Int32[Count];
            Int32 Result = Int32.MinValue;
            // The array is pinned only for the duration of each native call, so the GC may move it
            // between the read and the decrypt.
            fixed (Int32* ptr = &data[0])
            {
                Result = Dongle_ReadData(usercode, ptr, Count, DngNr, port);
            }
            // Result holds the short native return; any negative value counts as failure, while
            // zero and positive values pass.
            if (Result < 0)
                throw new Exception("Unable to read memory of dongle " + nr + ".");

            // Must run after a successful read, since decryption works on the words just loaded
            // into data.
            fixed (Int32* ptr = &data[0])
            {
                Result = Dongle_DecryptData(usercode, ptr, DngNr, port);
            }
            if (Result < 0)
                throw new Exception("Unable to decrypt memory of dongle " + nr + ".");

            return data;
        }

        /// <summary>
        /// The first Init/Count/Release only checks that a dongle exists, and each getter below
        /// then opens the API again itself. Validity is taken from dongle 1 only, whereas licenses
        /// and holders cover every dongle.
        /// </summary>
        public void GetDongleData(out int licenses, out string licenseHolders, out DateTime validity)
        {
            Init_MatrixAPI();
            Int16 numDongles = Dongle_Count(port);
            Release_MatrixAPI();

            if (numDongles == 0)
                throw new NoDongleAttached();

            licenses = GetLicenses();

            licenseHolders = GetLicenseHolders();

            validity = GetValidity(1);
        }

        /// <summary>
        /// Combines the license bits of all dongles by OR, e.g. 0b0101 on dongle 1 and 0b0011 on
        /// dongle 2 give 0b0111.
        /// </summary>
        public int GetLicenses()
        {
            Init_MatrixAPI();

            Int16 numDongles = Dongle_Count(port);

            if (numDongles == 0)
            {
                return 0;
            }

            int licenses = 0;

            // Dongle numbers are 1-based, so i+1 runs from 1 to numDongles.
            for (Int16 i = 0; i < numDongles; i++)
            {
                try
                {
                    // Any exception from reading or decrypting a dongle is swallowed by the empty
                    // catch below, so that dongle adds no bits and the loop continues.
                    Int32[] data = GetDeryptedData((Int16)(i + 1));

                    int temp = data[0];

                    licenses = licenses | temp;
                }
                catch
                {
                }
            }

            Release_MatrixAPI();

            return licenses;
        }

        /// <summary>
        /// dongleNr is passed through unchanged. A negative native result is turned into an
        /// exception after the API has been released, and no dongle at all gives 0 rather than an
        /// exception.
        /// </summary>
        public int GetSerialNumber(Int16 dongleNr)
        {
            Init_MatrixAPI();

            Int16 numDongles = Dongle_Count(port);

            if (numDongles == 0)
            {
                return 0;
            }

            int number = Dongle_ReadSerNr(usercode, dongleNr, port);

            Release_MatrixAPI();

            if (number < 0)
                throw new Exception("Unable to read serial-number of dongle " + dongleNr + " -> wrong usercode.");

            return number;
        }

        /// <summary>
        /// Joins non-empty names with ", ", e.g. "A", "" and "B" give "A, B". A name that fails to
        /// read throws out of the loop, because nothing here catches it.
        /// </summary>
        public string GetLicenseHolders()
        {
            Init_MatrixAPI();

            Int16 numDongles = Dongle_Count(port);

            if (numDongles == 0)
            {
                return "Not licensed.";
            }

            string licenseHolders = "";
            for (Int16 i = 0; i < numDongles; i++)
            {
                string temp = GetLicenseHolder((Int16)(i + 1));
                // A separator goes in only when both the new name and the text so far are
                // non-empty, so a leading or empty name adds no stray comma.
                if (temp != "" && licenseHolders != "")
                    licenseHolders += ", ";
                licenseHolders += temp;
            }

            Release_MatrixAPI();

            return licenseHolders;
        }

        /// <summary>
        /// Needs at least 15 words of memory (MemSize 60 or more), or else reading data[14] throws.
        /// </summary>
        private string GetLicenseHolder(Int16 nr)
        {
            Int32[] data = GetDeryptedData(nr);


            // With 24 chars, n is 6 and startAtPos is 9, so the name takes words 9 to 14.
            int startAtPos = 15 - licenseHolderChars / 4;

            int n = licenseHolderChars / 4;

            char[] licenseHolderRaw = new char[licenseHolderChars];
            int licenseHolderRawCount = 0;
            for(int i=0;i<n;i++)
            {
                // BitConverter yields the bytes in machine byte order, which is little-endian on
                // x86/x64, so the lowest byte of each word becomes the first character.
                byte[] buffer = BitConverter.GetBytes(data[startAtPos + i]);
                for(int j=0;j<buffer.Length;j++)
                {
                    // Each byte maps straight to a char in the range 0–255, so only single-byte
                    // (Latin-1) names come through intact.
                    licenseHolderRaw[licenseHolderRawCount] = (char)buffer[j];
                    licenseHolderRawCount++;
                }
            }

            string licenseHolder = new string(licenseHolderRaw);

            // Trim removes padding spaces at either end of the fixed-width field.
            return licenseHolder.Trim();
        }

        /// <summary>
        /// Opens and releases the API itself, so it can be called without a surrounding Init.
        /// </summary>
        private System.DateTime GetValidity(Int16 nr)
        {
            Init_MatrixAPI();
            Int32[] data = GetDeryptedData(nr);
            Release_MatrixAPI();

            // Words 1 (high) and 2 (low) together form a 64-bit tick count for DateTime. A negative
            // result is clamped to 0, because the DateTime constructor rejects negative ticks.
            long priceLong = data[1];
            priceLong = (long)data[1] << 32;
            priceLong = priceLong + (uint)data[2];

            if (priceLong < 0L)
                priceLong = 0L;

            DateTime validity = new DateTime(priceLong);

            // Zero ticks, from empty words or from the negative clamp, give DateTime.MinValue,
            // which is reported as MaxValue, i.e. no expiry.
            if (validity == DateTime.MinValue)
                validity = DateTime.MaxValue;

            return validity;
        }
    }

    /// <summary>
    /// The cipher works in place on a two-element Data block with a four-element Key. It uses the
    /// XTEA round structure with 32 rounds and wraps all arithmetic modulo 2^32.
    /// </summary>
    static class MatrixEncryption
    {
        public static void MxApp_Encrypt(uint[] Data, uint[] Key)
        {
            uint vResult1 = 0x00;
            uint vDelta = 0x9E3779B9;

            int intI = 32;
            while(intI-- > 0)
            {
                // In C#, + binds tighter than ^, so each round computes ((shifts) + Data[1]) XOR
                // (sum + key word), and vResult1 & 3 picks one of the four key words.
                Data[0] += (uint)(((Data[1] << 4) ^ (Data[1] >> 5)) + Data[1] ^ (vResult1 + Key[vResult1 & 3]));
                vResult1 += vDelta;
                Data[1] += (uint)(((Data[0] << 4) ^ (Data[0] >> 5)) + Data[0] ^ (vResult1 + Key[vResult1 >> 11 & 3]));
            }
        }

        public static void MxApp_Decrypt(uint[] Data, uint[] Key)
        {
            // This is the sum that Encrypt reaches after 32 additions of vDelta, taken modulo
            // 2^32, so decryption starts from the last round.
            uint vResult1 = 3337565984;     //= 0xC6EF3720
            uint vDelta = 0x9E3779B9;

            int intI = 32;
            while(intI-- > 0)
            {
                // The rounds run in reverse order: the half that Encrypt updated last is undone
                // first, and the sum steps back by vDelta between the two halves so that each
                // subtraction uses the same key word as its addition.
                Data[1] -= (uint)(((Data[0] << 4) ^ (Data[0] >> 5)) + Data[0] ^ (vResult1 + Key[vResult1 >> 11 & 3]));
                vResult1 = vResult1 - vDelta;
                Data[0] -= (uint)(((Data[1] << 4) ^ (Data[1] >> 5)) + Data[1] ^ (vResult1 + Key[vResult1 & 3]));
            }
        }
    }

    /// <summary>
    /// Three consecutive 16-bit fields; C# structs default to sequential layout, so this can be
    /// marshalled to a native structure with the same order.
    /// </summary>
    public struct DNGINFO
    {
        public Int16 LPT_Nr;
        public Int16 LPT_Adr;
        public Int16 DNG_Cnt;
    }
}
