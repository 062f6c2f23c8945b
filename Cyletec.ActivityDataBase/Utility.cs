/*
 * Byte helpers for building flash images: marshaling structs to byte arrays, producing 0xFF fill,
 * and packing Shift_JIS text into a 32-bit tag or a fixed buffer.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;

namespace Cyletec.ActivityDataBase
{
    public class Utility
    {
        // Shift_JIS needs the code-page encodings registered on .NET.
        static Utility()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// 構造体をbyte列に変換する
        /// </summary>
        /// <param name="setStructure">変更する構造体</param>
        /// <returns>生成したbyte配列</returns>
        public static byte[] StructureToByteArray(object setStructure, int arraySize)
        {
            // The struct is marshaled into unmanaged memory of its own size and copied to the
            // start of a zero-filled array of arraySize bytes, so arraySize must be at least the
            // struct size and any remainder stays 0x00.
            int size = Marshal.SizeOf(setStructure);
            byte[] result = new byte[arraySize];
            IntPtr p = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(setStructure, p, false);
            Marshal.Copy(p, result, 0, size);
            Marshal.FreeHGlobal(p);
            return result;
        }

        /// <summary>
        /// 構造体をbyte列に変換する
        /// </summary>
        /// <param name="setStructure">変更する構造体</param>
        /// <returns>生成したbyte配列</returns>
        public static byte[] StructureToByteArray(object setStructure)
        {
            // Same as above with the array sized exactly to the struct.
            int size = Marshal.SizeOf(setStructure);
            byte[] result = new byte[size];
            IntPtr p = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(setStructure, p, false);
            Marshal.Copy(p, result, 0, size);
            Marshal.FreeHGlobal(p);
            return result;
        }

        /// <summary>
        /// 無効データ（0xff）作成
        /// </summary>
        /// <param name="Size"></param>
        /// <returns></returns>
        public static byte[] NewInvalidBytes(int Size)
        {
            // Size 0 gives an empty array, and a negative Size throws OverflowException at
            // allocation.
            byte[] InvalidBytes = new byte[Size];
            for (var n = 0; n < InvalidBytes.Length; n++)
            {
                InvalidBytes[n] = 0xff;
            }
            return InvalidBytes;
        }


        public static uint StringToUInt32(string input)
        {
            System.Text.Encoding encodeSJIS = System.Text.Encoding.GetEncoding("Shift_JIS");
            // SetLength extends the stream with zero bytes, so "AB" gives 41 42 00 00, read by
            // BitConverter in machine byte order as 0x00004241 on little-endian; longer strings
            // are cut to their first 4 bytes, and a null input throws in GetBytes.
            MemoryStream ms = new MemoryStream();
            byte[] encodeByte = encodeSJIS.GetBytes(input);
            ms.Write(encodeByte, 0, encodeByte.Length < 4 ? encodeByte.Length : 4);
            ms.SetLength(4);
            return BitConverter.ToUInt32(ms.ToArray(), 0);
        }

        /// <summary>
        /// バッファ内に文字列を埋め込む
        /// </summary>
        /// <param name="input"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static bool StringToBlock(string input, byte[] buffer)
        {
            System.Text.Encoding encodeSJIS = System.Text.Encoding.GetEncoding("Shift_JIS");
            // Zeroes the whole buffer first so bytes after the text are 0; BlockCopy throws if the
            // encoded text is longer than the buffer, and otherwise the result is true.
            Array.Clear(buffer, 0, buffer.Length);
            byte[] encodebuffer = encodeSJIS.GetBytes(input);
            Buffer.BlockCopy(encodebuffer, 0, buffer, 0, encodebuffer.Length);
            return true;
        }

    }

}
