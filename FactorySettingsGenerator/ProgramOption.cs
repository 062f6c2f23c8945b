/*
 * Turns the command-line arguments into a ProgramOption holding full input and output paths and an
 * empty-file flag. Parse reads the arguments left to right, takes the argument after --in or --hex
 * as that option's value, and throws on an unknown token or a missing value; it then fills in the
 * output path when none was given.
 */
using System;
using System.IO;

namespace FactorySettingsGenerator
{
    class ProgramOption
    {
        public string InputFilePath { get; private set; }
        public string OutputHexFilePath { get; private set; }
        public bool GenerateEmptyXml { get; private set; }

        /// <summary>
        /// Returns the argument at index, the value that follows an option, and throws naming the
        /// option when that option was the last argument.
        /// </summary>
        private static string GetOptionParameter(string option, string[] args, int index)
        {
            if (index >= args.Length)
            {
                throw new Exception($"{option} option need argument.");
            }

            return args[index];
        }

        public static ProgramOption Parse(string[] args)
        {
            var options = new ProgramOption();

            for (int i = 0; i < args.Length; i++)
            {
                string option = args[i];

                switch (option)
                {
                    case "--in":
                        {
                            string argv = GetOptionParameter(args[i], args, i + 1);
                            options.InputFilePath = Path.GetFullPath(argv);
                            // Skips the consumed value so it is not read as an option; if an
                            // option repeats, its last value wins.
                            i++; // Proceed Next Index
                            break;
                        }

                    case "--hex":
                        {
                            string argv = GetOptionParameter(args[i], args, i + 1);
                            options.OutputHexFilePath = Path.GetFullPath(argv);
                            i++; // Proceed Next Index
                            break;
                        }

                    case "--empty":
                        {
                            options.GenerateEmptyXml = true;
                            break;
                        }

                    default:
                        throw new Exception($"Unknown option : {args[i]}");                        
                }
            }

            // With --empty no paths are needed, so the checks below are skipped.
            if (options.GenerateEmptyXml)
            {
                return options;
            }

            if (options.InputFilePath == null)
            {
                throw new Exception("--in option is not specified.");
            }

            if (options.OutputHexFilePath == null)
            {
                // Keeps the input path but swaps its extension, so C:\data\board.yml becomes
                // C:\data\board.hex.
                options.OutputHexFilePath = Path.ChangeExtension(options.InputFilePath, ".hex");
            }

            return options;
        }
    }
}
