/*
 * Parses command-line arguments into absolute input and output paths, and prints usage and version
 * text. Parse walks the arguments in order, so a repeated option keeps its last value.
 */
using System;
using System.IO;

namespace LedPatternConverter
{
	class ProgramOption
	{
		public string InputFilePath { get; private set; }
		public string OutputFilePath { get; private set; }
		/// <summary>
		/// The entry assembly's module name and version are read once, when the type is
		/// initialized.
		/// </summary>
		private static string ProgramName = System.Reflection.Assembly.GetEntryAssembly().ManifestModule.Name;
		private static Version ProductVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;

		/// <summary>
		/// Throws when the option's value would lie past the end of args, e.g. args ending with
		/// "--in".
		/// </summary>
		private static string GetOptionParameter(string option, string[] args, int index)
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

				switch (arg)
				{
					case "--in":
						string inputFileName = GetOptionParameter(args[i], args, i + 1);
						option.InputFilePath = Path.GetFullPath(inputFileName);
						// Skips the value just consumed so it is not parsed as an option.
						i++;
						break;
					case "--out":
						string outputFileName = GetOptionParameter(args[i], args, i + 1);
						option.OutputFilePath = Path.GetFullPath(outputFileName);
						i++;
						break;
					default:
						throw new Exception($"不明なオプション : {args[i]}");
				}
			}

			if (option.InputFilePath == null)
			{
				throw new Exception("--in オプションが指定されていません。");
			}

			if (option.OutputFilePath == null)
			{
				// Without --out the output sits beside the input: C:\a\b.txt becomes
				// C:\a\b.RgbLed.bin.
				option.OutputFilePath = Path.ChangeExtension(option.InputFilePath, ".RgbLed.bin");
			}

			return option;
		}

		public static void PrintUsage()
		{
			Console.WriteLine($"Usage: {ProgramName} --in <InputFile> --out <OutputFile>");
		}

		public static void PrintProgramInfo()
		{
			Console.WriteLine($"[{ProgramName} Ver.{ProductVersion}]");
		}
	}
}
