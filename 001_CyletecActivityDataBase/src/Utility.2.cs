using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace Cyletec.ActivityDataBase {
	internal static class Utility {
		/// <summary>
		/// Marshals obj into a buffer of padding bytes pre-filled with 0xFF; padding must be at
		/// least the marshalled size.
		/// </summary>
		public static byte[] StructureToByteArray(object obj, int padding) {
			Marshal.SizeOf(obj);
			byte[] buffer = NewInvalidBytes(padding);
			GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			Marshal.StructureToPtr(obj, handle.AddrOfPinnedObject(), false);
			handle.Free();
			return buffer;
		}

		public static byte[] StructureToByteArray(object obj) {
			int size = Marshal.SizeOf(obj);
			return StructureToByteArray(obj, size);
		}

		public static byte[] NewInvalidBytes(int size) {
			var result = new byte[size];
			for (int i = 0; i < size; i++) {
				result[i] = 0xFF;
			}
			return result;
		}

		/// <summary>
		/// Packs up to four ASCII characters into a UInt32 using BitConverter byte order; shorter
		/// strings are zero-filled and longer ones are cut to four characters.
		/// </summary>
		public static UInt32 StringToUInt32(string str) {
			var data = new byte[4];
			byte[] src = Encoding.ASCII.GetBytes(str);
			Array.Copy(src, data, Math.Min(data.Length, src.Length));
			return BitConverter.ToUInt32(data, 0);
		}
	}

}
