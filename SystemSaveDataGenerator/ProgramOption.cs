/*
 * Parses command-line arguments into absolute input and output paths, and prints the tool's name,
 * version, usage and chosen paths. Parse reads arguments left to right, and --in and --out each
 * take the following argument through GetOptionParameter. If an option is repeated, the last value
 * wins. Any other argument throws, --in is required, and a missing --out defaults to the input
 * path with a .hex extension.
 */
using System;
using System.IO;
using System.Reflection;

namespace SystemSaveDataGenerator
{
    class ProgramOption
    {
        /// <summary>
        /// Taken from the file name of the entry assembly's main module, so it follows whatever
        /// name the executable has.
        /// </summary>
        static readonly string ProgramName = Assembly.GetEntryAssembly().ManifestModule.Name;

        static readonly Version ProductVersion = Assembly.GetEntryAssembly().GetName().Version;

        /// <summary>
        /// 入力ファイルパス
        /// </summary>
        public string InputPath { get; private set; }

        /// <summary>
        /// 出力ファイルパス
        /// </summary>
        public string OutputPath { get; private set; }

        /// <summary>
        /// オプションに続くパラメータを返します。
        /// </summary>
        /// <param name="option"></param>
        /// <param name="args"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private static string GetOptionParameter(string option, string[] args, int index)
        {
            // The parameter must exist at index; for args {"--in"}, index 1 equals the length, so
            // this throws instead of reading past the end.
            if (index >= args.Length)
            {
                throw new Exception($"{option} オプションには引数が必須です。");
            }

            return args[index];
        }

        /// <summary>
        /// 引数をパースして、プログラムオプションを返します。
        /// </summary>
        /// <param name="args">コマンドライン引数</param>
        /// <returns>プログラムオプション</returns>
        public static ProgramOption Parse(string[] args)
        {
            var option = new ProgramOption();

            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
	            {
		            case "--in":
                        {
                            var param = GetOptionParameter(args[i], args, i + 1);
                            // Relative paths are resolved against the current directory at parse
                            // time.
                            option.InputPath = Path.GetFullPath(param);
                            // Skips the consumed parameter so it is not matched as an option
                            // itself.
                            i++;
                            break;
                        }

                    case "--out":
                    {
                            var param = GetOptionParameter(args[i], args, i + 1);
                            option.OutputPath = Path.GetFullPath(param);
                            i++;
                            break;
                        }

                    default:
                        throw new Exception($"不明なオプション : {args[i]}");
	            }
            }

            // Checked after the loop, so --in may appear before or after --out.
            if (option.InputPath == null)
            {
                throw new Exception("--in オプションが指定されていません.");
            }

            if (option.OutputPath == null)
            {
                // Keeps the input's folder and name, e.g. C:\data\save.yml becomes
                // C:\data\save.hex.
                option.OutputPath = Path.ChangeExtension(option.InputPath, ".hex");
            }

            return option;
        }

        /// <summary>
        /// 使用方法を表示します。
        /// </summary>
        public static void PrintUsage()
        {
            Console.WriteLine("Usage: {0} --in <YML File> --out <HEX File>", ProgramName);
            Console.WriteLine("     --in: 入力する YML ファイルを指定します。(必須)");
            Console.WriteLine("    --out: 出力する HEX ファイルを指定します。");
        }

        /// <summary>
        /// プログラム情報を表示します。
        /// </summary>
        public static void PrintProgramInfo()
        {
            Console.WriteLine($"[{ProgramName} Ver.{ProductVersion}]");
        }

        public static void PrintOption(ProgramOption option)
        {
            Console.WriteLine("[Parameter]");
            Console.WriteLine("  Input YML: {0}", option.InputPath);
            Console.WriteLine(" Output HEX: {0}", option.OutputPath);
        }
    }
}
