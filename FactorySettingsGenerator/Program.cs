using System;
using System.Reflection;
using Cyletec;


namespace FactorySettingsGenerator
{
    class Program
    {
        private static string ProgramName = Assembly.GetEntryAssembly().ManifestModule.Name;
        private static Version productVersion = Assembly.GetEntryAssembly().GetName().Version;
        private static string EmptyFileName = "Empty.FactorySettings.yml";

        static void Main(string[] args)
        {
            PrintVersion();

            if (args.Length == 0)
            {
                Usage();
                return;
            }

            var options = ProgramOption.Parse(args);
            PrintOption(options);

            if (options.GenerateEmptyXml)
            { 
                new Cyletec.FactorySettings().SaveToFile(EmptyFileName);
            }
            else
            { 
                var fs = FactorySettings.LoadFromFile(options.InputFilePath);

                var bin = fs.ToBinary();

                var ihex = new HexUtility.IntelHex32();
                ihex.AddBinaryEntry(FactorySettings.FactorySettingBaseAddress, bin);
                ihex.SaveToFile(options.OutputHexFilePath, 0xf9);
            }
            Console.WriteLine("[Success]");
        }
        

        static void Usage()
        {
            Console.WriteLine("Usage: {0} --in <Input File> --hex <Output HEX File> [--empty]", ProgramName);
            Console.WriteLine("   --in :   Specify Input File (Mandatory)");
            Console.WriteLine("   --hex :   Specify Output HEX File");
            Console.WriteLine("   --empty : Generate Empty XML.");
        }

        static void PrintVersion()
        {
            var configName = "release";
#if DEBUG
            configName = "debug";
#endif

            WriteLineColor(ConsoleColor.Green, "[{0} version {1} {2}]",ProgramName, productVersion, configName);
        }

        static void PrintOption(ProgramOption option)
        {
            Console.WriteLine("[Parameter]");
            if (option.GenerateEmptyXml)
            {
                Console.WriteLine($"Generate Empty File: {EmptyFileName}");
            }
            else
            {
                Console.WriteLine($"Input:  {option.InputFilePath}");
                Console.WriteLine($"Output: {option.OutputHexFilePath}");
            }
        }

        static void WriteLineColor(ConsoleColor color, string format, params object[] obj)
        {
            string colorString = "\x1b[";

            switch (color)
            {
                case ConsoleColor.Black:
                    colorString += "30m";
                    break;
                case ConsoleColor.Red:
                    colorString += "31m";
                    break;
                case ConsoleColor.Green:
                    colorString += "32m";
                    break;
                case ConsoleColor.Yellow:
                    colorString += "33m";
                    break;
                case ConsoleColor.Blue:
                    colorString += "34m";
                    break;
                case ConsoleColor.Magenta:
                    colorString += "35m";
                    break;
                case ConsoleColor.Cyan:
                    colorString += "36m";
                    break;
                case ConsoleColor.Gray:
                    colorString += "37m";
                    break;
            }

            Console.WriteLine(colorString + format, obj);
            Console.Write("\x1b[0m");

        }
    }
}
