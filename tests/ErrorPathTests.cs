/*
 * Runs each command-line program in a child process with missing, unknown or malformed arguments,
 * or with bad input YAML, and checks the exit code, the printed text and, for two programs, that
 * no output file appears. Every case gets its own new temporary folder from NewFolder, so no file
 * left by another case can be picked up.
 */
using System.IO;
using Xunit;
using static Cyletec.Tests.ProgramRunner;

namespace Cyletec.Tests
{
    public class ErrorPathTests
    {
        /// <summary>
        /// FactorySettingsGenerator is expected to print its usage and still exit with 0 when run
        /// bare, while the other four exit with 1.
        /// </summary>
        [Theory]
        [InlineData("DatabaseConverter", 1)]
        [InlineData("FilledHexGenerator", 1)]
        [InlineData("LedPatternConverter", 1)]
        [InlineData("SystemSaveDataGenerator", 1)]
        [InlineData("FactorySettingsGenerator", 0)]
        public void NoArguments_PrintsUsage(string program, int expectedCode)
        {
            var (code, output) = Run(program, NewFolder());

            Assert.Equal(expectedCode, code);
            Assert.Contains("Usage", output);
        }

        [Theory]
        [InlineData("DatabaseConverter", "不明なオプション : --bogus", "--bogus")]
        [InlineData("FactorySettingsGenerator", "Unknown option : --bogus", "--bogus")]
        [InlineData("FilledHexGenerator", "--size オプションには引数が必須です。", "--address 1000 --size")]
        [InlineData("LedPatternConverter", "--in オプションが指定されていません。", "--out x.bin")]
        [InlineData("SystemSaveDataGenerator", "指定されたファイルが見つかりません。", "--in missing.yml")]
        [InlineData("StaticSectionCreator", "Arg Length Invalid", "0A1B2C")]
        [InlineData("FactorySettingCreatorForInspect", "BT Sign Length Invalid", "--in fs.yml --bt_sign AB --cert_key 00 --contents_id 00 --serial_num 0")]
        public void BadArguments_FailWithMessage(string program, string message, string args)
        {
            // The single InlineData string is cut at spaces, so "--address 1000 --size" becomes
            // three arguments with no value after --size; no argument in these cases can contain a
            // space.
            var (code, output) = Run(program, NewFolder(), args.Split(' '));

            Assert.NotEqual(0, code);
            Assert.Contains(message, output);
        }

        [Fact]
        public void LedPatternConverter_RefusesRgbThatIsNotThreeHexDigits()
        {
            var dir = NewFolder();
            // Only the second note changes, from three hex digits 0A3 to two, 0A; the first note
            // F80 stays valid.
            Write(dir, "led.yml", LedYaml.Replace("0A3", "0A"));

            var (code, output) = Run("LedPatternConverter", dir, "--in", "led.yml");

            Assert.Equal(1, code);
            Assert.Contains("'rgb: 0A' は認識できないフォーマットです。", output);
            Assert.False(File.Exists(Path.Combine(dir, "led.RgbLed.bin")));
        }

        [Theory]
        [InlineData("sounds:\n  - {id: beep, file: beep.raw}\nactivities:\n  - {slotno: 0, tag: A, sound: boop}\n", "KeyNotFoundException")]
        [InlineData("leds: []\nactivities:\n  - {slotno: 0, tag: A, led: blink}\n", "KeyNotFoundException")]
        [InlineData("sounds:\n  - {id: beep, file: big.raw, sizetype: Small}\n", "最大サイズ（8192 byte）を超えています")]
        [InlineData("activities:\n  - {tag: A}\n", "'slotno' が指定されていない Activity が存在します。")]
        public void DatabaseConverter_RefusesBadDataBase(string yaml, string message)
        {
            var dir = NewFolder();
            // Both sound files exist in every case, so only the YAML decides the outcome; big.raw
            // has 8193 bytes, one more than the 8192 named in the size message for a Small sound.
            File.WriteAllBytes(Path.Combine(dir, "beep.raw"), new byte[] { 1 });
            File.WriteAllBytes(Path.Combine(dir, "big.raw"), new byte[8193]);
            Write(dir, "db.yml", yaml);

            var (code, output) = Run("DatabaseConverter", dir, "--yml", "db.yml");

            Assert.Equal(1, code);
            Assert.Contains("Error", output);
            Assert.Contains(message, output);
            Assert.False(File.Exists(Path.Combine(dir, "db.hex")));
        }
    }
}
