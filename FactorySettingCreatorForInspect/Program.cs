/*
 * Builds an Intel HEX image of factory settings from an input file and command-line values. Main
 * first deletes the existing .hex files, checks the argument count, and passes the arguments to
 * ProgramOption.Parse, which fills five string properties and rejects missing or wrong-length
 * values. It then hashes the input file with SHA1 and loads the settings from that same file. It
 * overrides the content ID and serial number, turns the signature and key hex strings into bytes,
 * and places the binary at the settings base address. The output file is named from the first six
 * hash characters, and any exception prints its message and returns 1.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography.X509Certificates;

namespace FactorySettingCreatorForInspect
{
    class Program
    {

        #region private

        /// <summary>
        /// Five options, each followed by one value, give ten arguments; Parse does not count them,
        /// so Main checks.
        /// </summary>
        private const int NeedArgLength = 10;

        /// <summary>
        /// Takes six characters from the 40-character SHA1 string.
        /// </summary>
        private const int HexFileNameLength = 6;

        /// <summary>
        /// Main Method
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        static int Main(string[] args)
        {
            try
            {
                // Runs before the argument check, so .hex files under the current directory and
                // its subdirectories are removed even when the run then fails.
                EraseHexFiles();
                if (args.Length != NeedArgLength)
                {
                    Console.WriteLine("Args Length Error");
                    return 1;
                }

                var option = ProgramOption.Parse(args);
                // The hash covers the raw input file, so the same input always yields the same
                // output file name.
                string hash = GetHashValue(option.InputFilePath);
                Cyletec.FactorySettings settings = Cyletec.YamlSerializableDocument<Cyletec.FactorySettings>.LoadFromFile(option.InputFilePath);
                // Eight hex characters parse to a uint, for example "0000ABCD" becomes 43981;
                // non-hex text throws a FormatException, which the catch below reports.
                settings.ContentId = uint.Parse(option.ContentId, System.Globalization.NumberStyles.HexNumber);
                settings.SerialNumber = option.SerialNumber;

                // The 512-character signature becomes 256 bytes and the 32-character key becomes
                // 16 bytes.
                var settingBin = settings.ToBinary(ConvertStringToBytes(option.BTSign), ConvertStringToBytes(option.CertPublicKey));
                HexUtility.IntelHex32 hex = new HexUtility.IntelHex32();
                hex.AddBinaryEntry(Cyletec.FactorySettings.FactorySettingBaseAddress, settingBin);
                // The name is resolved against the current directory, for example hash "3f9a1c…"
                // gives "3f9a1c.hex" there.
                hex.SaveToFile(Path.GetFullPath(hash.Substring(0, HexFileNameLength) + ".hex"), 0xF9);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            return 0;
        }


        /// <summary>
        /// Convert Hex String To bytes;
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        static byte[] ConvertStringToBytes(string str)
        {
            // Counts whole two-character pairs, so an odd trailing character is dropped: "A1F"
            // gives length 1 and the single byte 0xA1.
            int length = str.Length / 2;
            byte[] result = new byte[length];
            for (int i = 0; i < length; i++)
            {
                // A pair that is not hex throws a FormatException.
                result[i] = byte.Parse(str.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
            }
            return result;
        }



        /// <summary>
        /// Gets the file's SHA1 hash value 
        /// </summary>
        /// <param name="path">path</param>
        /// <returns></returns>
        private static string GetHashValue(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // BitConverter yields "A1-B2-…"; removing the dashes and lowercasing leaves 40
                // lowercase hex characters.
                return BitConverter.ToString(
                        System.Security.Cryptography.SHA1.Create().ComputeHash(fs)
                        ).Replace("-", "").ToLower();
            }
        }
        /// <summary>
        /// Erases the hexfiles.
        /// </summary>
        private static void EraseHexFiles()
        {
            // GetFiles returns the full list before any deletion starts.
            foreach (var file in Directory.GetFiles(Directory.GetCurrentDirectory(), "*.hex", SearchOption.AllDirectories))
            {
                File.Delete(file);
            }
        }
        #endregion
    }

    /// <summary>
    /// Program option.
    /// </summary>
    class ProgramOption
    {

        /// <summary>
        /// Constants.
        /// </summary>
        internal static class Constants
        {
            /// <summary>
            /// Lengths count hex characters of the argument strings, so each holds half as many
            /// bytes.
            /// </summary>
            public const int BTSignLength = 512;
            public const int CertPublicKeyLength = 32;
            public const int ContentIdLength = 8;
            public const int SerialNumberLength = 16;
        }


        #region properties

        public string InputFilePath
        {
            get;
            private set;
        }

        public string BTSign
        {
            get;
            private set;
        }

        public string CertPublicKey
        {
            get;
            private set;
        }

        public string ContentId
        {
            get;
            private set;
        }

        public string SerialNumber
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// The index points at the value after the option; an option given as the last argument has
        /// no value and throws.
        /// </summary>
        private static string GetOptionParameter(string option, string[] args, int index)
        {
            if (index >= args.Length)
            {
                throw new Exception(string.Format("{0} option need argument.", option));
            }
            else
            {
                return args[index];
            }
        }

        /// <summary>
        /// Parse specified arguments.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static ProgramOption Parse(string[] args)
        {
            ProgramOption option = new ProgramOption();
            // Each case advances i past the value it consumed; a repeated option overwrites the
            // earlier value.
            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                switch (arg)
                {
                    case @"--in":
                        string input = GetOptionParameter(args[i], args, i + 1);
                        // A relative path is resolved against the current directory.
                        option.InputFilePath = Path.GetFullPath(input);
                        i++;
                        break;
                    case @"--bt_sign":
                        option.BTSign = GetOptionParameter(args[i], args, i + 1);
                        i++;
                        break;
                    case @"--cert_key":
                        option.CertPublicKey = GetOptionParameter(args[i], args, i + 1);
                        i++;
                        break;
                    case @"--contents_id":
                        option.ContentId = GetOptionParameter(args[i], args, i + 1);
                        i++;
                        break;
                    case @"--serial_num":
                        option.SerialNumber = GetOptionParameter(args[i], args, i + 1);
                        i++;
                        break;
                    default:
                        // Any token in option position that is not one of the five names, such as
                        // a stray value, ends parsing.
                        throw new Exception(string.Format("Unknown option : {0}", args[i]));
                }
            }
            // Every public property here is a string, so a null one means its option never
            // appeared; with ten arguments this happens when another option was repeated.
            foreach (var prop in option.GetType().GetProperties())
            {
                if (prop.GetValue(option, null) == null)
                {
                    throw new Exception(prop.Name + " is not specified.");
                }
            }
            // Only lengths are checked here; whether the characters are hex is found later when
            // Main parses them.
            if (option.BTSign.Length != Constants.BTSignLength)
            {
                throw new Exception(string.Format("BT Sign Length Invalid \n right : {0}    wrong : {1}", Constants.BTSignLength, option.BTSign.Length));
            }
            if (option.CertPublicKey.Length != Constants.CertPublicKeyLength)
            {
                throw new Exception(string.Format("CertPublicKey Length Invalid \n right : {0}    wrong : {1}", Constants.CertPublicKeyLength, option.CertPublicKey.Length));
            }
            if (option.ContentId.Length != Constants.ContentIdLength)
            {
                throw new Exception(string.Format("ContentId Length Invalid \n right : {0}    wrong : {1}", Constants.ContentIdLength, option.ContentId.Length));
            }
            if (option.SerialNumber.Length != Constants.SerialNumberLength)
            {
                throw new Exception(string.Format("SerialNumber Length Invalid \n right : {0}    wrong : {1}", Constants.SerialNumberLength, option.SerialNumber.Length));
            }
            return option;
        }

    }
}
