/*
 * Parses command-line arguments into input and output file paths, and prints the program banner
 * and usage text. Each recognised option takes the next argument as its value, which is made
 * absolute, and any other argument throws. The name and version come from the entry assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace DatabaseConverter
{
	class ProgramOption
	{
		static string ProgramName = Assembly.GetEntryAssembly().ManifestModule.Name;
		static Version ProductVersion = Assembly.GetEntryAssembly().GetName().Version;
		public string InputYmlFilePath { get; private set; }
		public string OutputHexFilePath { get; private set; }
		public string OutputBinFilePath { get; private set; }

		static string GetOptionParameter(string option, string[] args, int index)
		{
			// An option given as the last argument has no value, so parsing fails here.
			if (index >= args.Length)
			{
				throw new Exception($"{option} オプションには引数が必須です。");
			}
			return args[index];
		}
		
		public static ProgramOption Parse(string[] args)
		{
			var result = new ProgramOption();
			for(int i = 0; i < args.Length; i++)
			{
				var arg = args[i];
				switch(arg)
				{
					case "--yml":
						{
							var p = GetOptionParameter(args[i], args, i + 1);
							result.InputYmlFilePath = Path.GetFullPath(p);
							// Skipping the consumed value stops the loop from reading it as an
							// option; a repeated option overwrites the earlier path.
							i++;
							break;
						}
					case "--hex":
						{
							var p = GetOptionParameter(args[i], args, i + 1);
							result.OutputHexFilePath = Path.GetFullPath(p);
							i++;
							break;
						}
					case "--bin":
						{
							var p = GetOptionParameter(args[i], args, i + 1);
							result.OutputBinFilePath = Path.GetFullPath(p);
							i++;
							break;
						}
					default:
						throw new Exception($"不明なオプション : {args[i]}");
				}
			}
			if (result.InputYmlFilePath == null)
			{
				throw new Exception($"--yml オプションが指定されていません。");
			}
			if (result.OutputHexFilePath == null)
			{
				// Without --hex, the input path is used with its extension replaced, so
				// C:\data\db.yml gives C:\data\db.hex.
				result.OutputHexFilePath = Path.ChangeExtension(result.InputYmlFilePath , ".hex");
			}
			return result;
		}

		public static void PrintUsage()
		{
			Console.WriteLine($"Usage: {ProgramName} --yml <Input YML file> --hex <Output HEX file> [Option]");
			Console.WriteLine($"    --yml: 入力する YML ファイルを指定します。(必須)");
			Console.WriteLine($"    --hex: 出力する HEX ファイルを指定します。省略した場合は --yml のファイル名 + .hex が指定されます。");
			Console.WriteLine($"    --bin: 出力する BIN ファイルを指定します。省略した場合は BIN は出力されません。");
		}
		
		public static void PrintProgramInfo()
		{
			Console.WriteLine($"[{ProgramName} Ver.{ProductVersion}]");
		}
	}
}
