/*
 * Turns a YAML file into an Intel HEX image. It parses the options, loads the YAML as
 * SystemSaveData, and writes its bytes into an IntelHex32 starting at
 * SystemSaveData.SystemSaveDataBaseAddress, then saves that to the output path. Any exception,
 * including a missing input file, is printed and gives exit code 1; success gives 0.
 */
using System;
using System.IO;
using HexUtility;
using Cyletec;

namespace SystemSaveDataGenerator
{
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                ProgramOption.PrintProgramInfo();
                // Running with no arguments prints usage and returns 1 without parsing.
                if (args.Length == 0)
                {
                    ProgramOption.PrintUsage();
                    return 1;
                }

                var option = ProgramOption.Parse(args);
                ProgramOption.PrintOption(option);

                if (!File.Exists(option.InputPath))
                {
                    throw new Exception($"指定されたファイルが見つかりません。パス：{option.InputPath}");
                }

                var systemSaveData = YamlSerializableDocument<SystemSaveData>.LoadFromFile(option.InputPath);

                var intelHex = new IntelHex32();
                intelHex.AddBinaryEntry(SystemSaveData.SystemSaveDataBaseAddress, systemSaveData.ToByteArray());
                intelHex.SaveToFile(option.OutputPath, 0xF9);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return 1;
            }
        }
    }
}
