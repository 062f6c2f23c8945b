/*
 * Parses and prints the command-line options for the fill tool. Parse walks the arguments as
 * option names each followed by a value and fills the nullable properties. It then checks that
 * address, size and fill byte are present, and derives a default output path when --out is absent.
 * The static print helpers report the program name, version, usage and the parsed values.
 */
using System;
using System.Reflection;

namespace FilledHexGenerator
{
    class ProgramOption
    {
        /// <summary>
        /// Program name and version are read once from the entry assembly, for the banner and the
        /// usage text.
        /// </summary>
        static readonly string ProgramName = Assembly.GetEntryAssembly().ManifestModule.Name;
        static readonly Version ProductVersion = Assembly.GetEntryAssembly().GetName().Version;

        /// <summary>
        /// ファイル出力先
        /// </summary>
        public string OutputPath { get; private set; }

        /// <summary>
        /// 開始アドレス
        /// </summary>
        public uint? StartAddress { get; private set; }

        /// <summary>
        /// サイズ (バイト数)
        /// </summary>
        public uint? Size { get; private set; }

        /// <summary>
        /// 埋めるデータ
        /// </summary>
        public byte? FillData { get; private set; }

        /// <summary>
        /// Returns the value after an option name, and throws when the option is the last argument,
        /// e.g. args ending in --size.
        /// </summary>
        static string GetOptionParameter(string option, string[] args, int index)
        {
            if (index >= args.Length)
            {
                throw new Exception($"{option} オプションには引数が必須です。");
            }
            return args[index];
        }

        public static ProgramOption Parse(string[] args)
        {
            var option = new ProgramOption();

            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                // Each option consumes its value by advancing i. A repeated option overwrites the
                // earlier value, and any other argument, including a stray value, throws.
                switch (arg)
                {
                    case "--address":
                        {
                            var param = GetOptionParameter(args[i], args, i + 1);
                            // AllowHexSpecifier reads the text as hex digits without a 0x prefix,
                            // so 8000 gives address 0x8000.
                            option.StartAddress = uint.Parse(param, System.Globalization.NumberStyles.AllowHexSpecifier);
                            i++;
                            break;
                        }
                    case "--fillData":
                        {
                            var param = GetOptionParameter(args[i], args, i + 1);
                            option.FillData = byte.Parse(param, System.Globalization.NumberStyles.AllowHexSpecifier);
                            i++;
                            break;
                        }
                    case "--size":
                        {
                            var param = GetOptionParameter(args[i], args, i + 1);
                            // Size, unlike address and fill data, is parsed as decimal.
                            option.Size = uint.Parse(param);
                            i++;
                            break;
                        }
                    case "--out":
                        {
                            var param = GetOptionParameter(args[i], args, i + 1);
                            // Relative paths resolve against the current directory.
                            option.OutputPath = System.IO.Path.GetFullPath(param);
                            i++;
                            break;
                        }
                    default:
                        {
                            throw new Exception($"不明なオプション : {args[i]}");
                        }
                }
            }

            // Required-option checks run after the loop, so options may appear in any order.
            if (option.StartAddress == null)
            {
                throw new Exception("--address オプションが指定されていません。");
            }
            if (option.Size == null)
            {
                throw new Exception("--size オプションが指定されていません。");
            }
            if (option.FillData == null)
            {
                throw new Exception("--fillData オプションが指定されていません。");
            }
            if (option.OutputPath == null)
            {
                // The end address is start plus size, one past the last filled byte: --address
                // 8000 --size 256 --fillData FF gives FilledData_0x00008000-0x00008100_0xFF.hex.
                option.OutputPath = System.IO.Path.GetFullPath($"FilledData_0x{option.StartAddress:X8}-0x{option.StartAddress + option.Size:X8}_0x{option.FillData:X2}.hex");
            }

            return option;
        }

        public static void PrintUsage()
        {
            Console.WriteLine($"Usage: {ProgramName} --address <HEX Start Address> --size <Fill Size> --fillData <Fill Data> [Option]");
            Console.WriteLine("     --address: 出力する HEX の開始アドレスを指定します。(必須)");
            Console.WriteLine("        --size: 出力する HEX のサイズ指定します。(必須)");
            Console.WriteLine("    --fillData: 出力する HEX に埋めるバイトデータを指定します。(必須)");
            Console.WriteLine("         --out: 出力する HEX のファイル名を指定します。");
            Console.WriteLine("");
            Console.WriteLine("任意のアドレスに、任意のサイズの領域を、任意のバイトデータで埋めた HEX を出力するツールです。");
        }

        public static void PrintProgramInfo()
        {
            Console.WriteLine($"[{ProgramName} Ver.{ProductVersion}]");
        }

        public static void PrintOption(ProgramOption option)
        {
            Console.WriteLine("[Parameter]");
            // As in the default file name, the upper bound shown is exclusive.
            Console.WriteLine($"  Address: 0x{option.StartAddress:X8} - 0x{option.StartAddress + option.Size:X8}");
            Console.WriteLine($"     Size: {option.Size} byte");
            Console.WriteLine($"Fill Data: 0x{option.FillData:X2}");
            Console.WriteLine($"   Output: {option.OutputPath}");
        }
    }
}
