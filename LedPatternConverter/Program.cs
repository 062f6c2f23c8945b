/*
 * Runs the converter from the command line: parses arguments, loads the input pattern file and
 * saves it to the output path, returning 0 on success.
 */
using System;
using Cyletec.RgbLedPattern;

namespace LedPatternConverter
{
	class Program
	{
		static int Main(string[] args)
		{
			try
			{
				ProgramOption.PrintProgramInfo();

				// With no arguments only usage is shown; parse or file errors reach the catch and
				// also return 1.
				if (args.Length < 1)
				{
					ProgramOption.PrintUsage();
					return 1;
				}

				ProgramOption option = ProgramOption.Parse(args);
				Console.WriteLine($"Input  : {option.InputFilePath}");
				Console.WriteLine($"Output : {option.OutputFilePath}");

				var ledPatternFormat = RgbLedPatternFormat.LoadFromFile(option.InputFilePath);
				ledPatternFormat.SaveToFile(option.OutputFilePath);

				Console.WriteLine($"\nSuccess");
				return 0;
			}
			catch (Exception ex)
			{
				Console.WriteLine($"\nError");
				Console.WriteLine(ex);
				return 1;
			}
		}
	}
}
