/*
 * Converts a struct to and from its marshaled byte layout by copying through a temporary unmanaged
 * buffer, which is freed in every path, and reads a struct's bytes as a zero-terminated string.
 * Failures return null, default or an empty string instead of throwing.
 */
using System;
using System.Text;

namespace evdaro.CameraCapture.Discovery.UniversalScanner;

#region Extensions
/// <summary>
/// Auto layout a structure into a byte array
/// </summary>
public static class MemoryUtils
{
	/// <summary>
	/// Array length is the marshaled size from Marshal.SizeOf, not the managed size; returns null
	/// if marshaling throws.
	/// </summary>
	public static byte[] GetBytes<T>(this T s) where T : struct
	{
		int len = global::System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
		byte[] arr = new byte[len];
		global::System.IntPtr ptr = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(len);
		try
		{
			global::System.Runtime.InteropServices.Marshal.StructureToPtr(s, ptr, true);
			global::System.Runtime.InteropServices.Marshal.Copy(ptr, arr, 0, len);
		}
		catch { arr = null; }
		finally
		{
			global::System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
		}
		return arr;
	}
	public static T GetStruct<T>(this byte[] array) where T : struct
	{
		int len = global::System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
		global::System.IntPtr ptr = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(len);
		try
		{
			// An array shorter than the struct's marshaled size makes this copy throw, so the
			// caller gets default(T).
			global::System.Runtime.InteropServices.Marshal.Copy(array, 0, ptr, len);
			return (T)global::System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(T));
		}
		catch
		{
			return default;
		}
		finally
		{
			global::System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
		}
	}
	public static string GetString<T>(this System.Text.Encoding enc, T source) where T : struct
	{
		var arr = GetBytes<T>(source);
		if (arr != null)
		{
			var len = arr.Length;
			// Stops at the first zero byte: bytes 41 42 00 43 give length 2 and two characters,
			// while a leading zero gives "".
			for (int n = 0; n < arr.Length; n++)
			{
				if (arr[n] == 0x00)
				{
					len = n;
					break;
				}
			}
			if (len > 0)
				return enc.GetString(arr, 0, len);
		}
		return "";
	}
}
#endregion
