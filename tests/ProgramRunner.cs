/*
 * Helpers the test classes import with using static: a new temporary folder per test, a run of a
 * built program in its own process, a HEX reader into an address-to-byte map, byte lookups, file
 * writing, and one LED pattern YAML with the bytes it must convert to. Folders made here are not
 * deleted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using HexUtility;

namespace Cyletec.Tests
{
    static class ProgramRunner
    {
        public static string NewFolder()
        {
            // The GUID in N format is 32 hex digits without hyphens, so each call makes a folder
            // of its own.
            var dir = Path.Combine(Path.GetTempPath(), "cyletec-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Starts the built program's Main in a process of its own, in workDir.
        public static (int ExitCode, string Output) Run(string program, string workDir, params string[] args)
        {
            var info = new ProcessStartInfo("dotnet") { WorkingDirectory = workDir, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
            foreach (var arg in args) info.ArgumentList.Add(arg);
            using var process = Process.Start(info);
            // Standard error is drained in the background while standard output is read to its
            // end, so neither pipe can fill and stall the child; the result is all of stdout
            // followed by all of stderr, not interleaved.
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output + error.Result);
        }

        // Reads a HEX file through IntelHex32.HexParser into address -> byte.
        public static Dictionary<uint, byte> ReadHex(string path)
        {
            var image = new Dictionary<uint, byte>();
            uint upper = 0;
            foreach (var record in IntelHex32.HexParser.HexFileToRecords(path))
            {
                if (record is IntelHex32.ExtendedLinearAddressRecord extended) upper = (uint)extended.ExtendedAddress << 16;
                if (record is IntelHex32.DataRecord)
                {
                    // Dictionary.Add throws on a repeated address, so a HEX file writing any byte
                    // twice fails the test; record types other than these two are skipped.
                    for (int i = 0; i < record.DataLength; i++) image.Add(upper + record.OffsetAddress + (uint)i, record.DataBytes[i]);
                }
            }
            return image;
        }

        public static byte[] Bytes(Dictionary<uint, byte> image, uint address, int count)
        {
            return Enumerable.Range(0, count).Select(i => image[address + (uint)i]).ToArray();
        }

        public static string Write(string dir, string name, string text)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        public const string LedYaml = "header:\n  formatversion: 0\ndatainfo:\n  colortype: 0\n  repeat: 2\ncolornotes:\n"
            + "  - {duration: 10, modulation: 0, rgb: F80}\n  - {duration: 20, modulation: 1, rgb: 0A3}\n";

        /// <summary>
        /// Four header bytes (0, total length 10, note count 2, repeat 2), then three bytes per
        /// note: duration, green nibble over red nibble, modulation nibble over blue nibble; F80
        /// with modulation 0 gives 0A 8F 00.
        /// </summary>
        public static readonly byte[] LedBytes = { 0x00, 0x0A, 0x02, 0x02, 0x0A, 0x8F, 0x00, 0x14, 0xA0, 0x13 };
    }
}
