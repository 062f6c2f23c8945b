/*
 * Builds an Intel HEX file from one 12-character hex argument. The argument's six bytes, in
 * reversed order, go between a fixed 21-byte leading block and a 13-byte trailing block. The
 * resulting 40 bytes are stored from address 0xFF000000 and saved as "<argument>.hex" in the
 * current directory. Any error prints its message and returns 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using HexUtility;

#pragma warning disable 1591

namespace StaticSectionCreator
{
    internal class Program
    {
        private const int ArgNum = 1;
        private const int ArgLength = 12;
        private const uint StaticSectionBaseAddress = 0xFF00_0000u;

        private static readonly byte[] PreSectionData = {
            0x01, 0x08, 0x00, 0xF0, 0x00, 0x00, 0x62,
            0x08, 0xC0, 0x5D, 0x89, 0xFD, 0x04, 0x00,
            0xFF, 0xFF, 0xFF, 0xFF, 0x40, 0x06, 0x00
        };

        private static readonly byte[] PostSectionData = {
            0x02, 0x0A, 0x00, 0x00, 0x40, 0x00, 0x00, 0x00,
            0x20, 0x00, 0x00, 0x00, 0x10
        };

        private static int Main(string[] args)
        {
            try
            {
                if (args.Length != ArgNum)
                {
                    throw new Exception($"Args Num Invalid\n right : {ArgNum}    wrong : {args.Length}");
                }

                // Twelve characters give exactly six bytes; non-hex characters make byte.Parse
                // throw, which the catch reports.
                if (args[0].Length != ArgLength)
                {
                    throw new Exception($"Arg Length Invalid\n right : {ArgLength}    wrong : {args[0].Length}");
                }

                List<byte> sectionBin = new List<byte>();
                sectionBin.AddRange(PreSectionData);
                sectionBin.AddRange(ConvertStringToReverseBytes(args[0]));
                sectionBin.AddRange(PostSectionData);

                IntelHex32 ih = new IntelHex32();
                ih.AddBinaryEntry(StaticSectionBaseAddress, sectionBin.ToArray());
                ih.SaveToFile(Path.GetFullPath(args[0] + ".hex"), 0xF9);
                return 0;
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.Message);
                return 1;
            }
        }

        /// <summary>
        /// Parses each two-character pair as one byte; an odd last character would be ignored.
        /// </summary>
        private static byte[] ConvertStringToReverseBytes(string str)
        {
            int num = str.Length / 2;
            byte[] returnData = new byte[num];
            for (int i = 0; i < num; i++)
            {
                returnData[i] = byte.Parse(str.Substring(2 * i, 2), NumberStyles.HexNumber);
            }

            // For example, "0A1B2C3D4E5F" parses to 0A 1B 2C 3D 4E 5F and becomes 5F 4E 3D 2C 1B
            // 0A.
            Array.Reverse(returnData);
            return returnData;
        }
    }
}
