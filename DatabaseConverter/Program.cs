/*
 * Runs the command-line conversion. It parses the options, loads the YAML query document and
 * builds the database from it. It then serializes the database to Intel HEX and saves the HEX
 * file, plus a binary file when one is requested.
 */
using System;
using Cyletec;
using Cyletec.ActivityDataBase;
namespace DatabaseConverter
{
	internal class Program
	{
		private static int Main(string[] args)
		{
			ProgramOption.PrintProgramInfo();
			// With no arguments, only the usage text is printed and exit code 1 is returned.
			if (args.Length < 1)
			{
				ProgramOption.PrintUsage();
				return 1;
			}

			try
			{
				var opt = ProgramOption.Parse(args);
				Console.WriteLine($"Input  : {opt.InputYmlFilePath}");
				Console.WriteLine($"Output : {opt.OutputHexFilePath}");

				var query = YamlSerializableDocument<DataBaseQueryDocument>
					.LoadFromFile(opt.InputYmlFilePath);

				var db = DataBaseBuilder
					.FromDataBaseQueryDocument(query);

				var intelhex = DataBaseSerializer
					.ConvertToIntelHex32(db);

				intelhex.SaveToFile(opt.OutputHexFilePath, 0xF9);
				if (opt.OutputBinFilePath != null)
				{
					intelhex.SaveToBinaryFile(opt.OutputBinFilePath);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("\nError");
				Console.WriteLine(ex);
				return 1;
			}

			Console.WriteLine("\nSuccess");

			return 0;
		}
	}
}
