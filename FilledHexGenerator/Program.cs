/*
 * Writes an Intel HEX file holding one address range filled with a single byte. Options are parsed
 * and echoed, the filled array is added to an IntelHex32 and saved, and any exception is printed
 * with exit code 1.
 */
using HexUtility;
using System;

namespace FilledHexGenerator
{
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                ProgramOption.PrintProgramInfo();

                if (args.Length == 0)
                {
                    ProgramOption.PrintUsage();
                    return 1;
                }

                var option = ProgramOption.Parse(args);
                ProgramOption.PrintOption(option);

                var hex = new IntelHex32();
                // Parse rejects a missing address, size or fill byte, so these nullable casts
                // always have values.
                hex.AddBinaryEntry((uint)option.StartAddress, GetFilledByteArray((uint)option.Size, (byte)option.FillData));
                hex.SaveToFile(option.OutputPath, 0xF9);

                Console.WriteLine("[Success]");

                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Console.WriteLine("[Error]");
                return 1;
            }
        }

        private static byte[] GetFilledByteArray(uint size, byte data)
        {
            var array = new byte[size];

            for (int i = 0; i < array.Length; i++)
            {
                array[i] = data;
            }

            return array;
        }
    }
}
