/*
 * Runs each program on a small valid input in a fresh folder and reads back what it wrote, mostly
 * HEX files turned into an address-to-byte map by ReadHex, then compares bytes at fixed addresses;
 * the last tests round-trip XML and YAML documents in-process. Because Bytes throws on an
 * unwritten address, every compared range must also be fully written. Assert.True(code == 0,
 * output) makes a failure show the program's own output.
 */
using System.IO;
using System.Linq;
using System.Text;
using Cyletec.ActivityDataBase;
using Xunit;
using static Cyletec.Tests.ProgramRunner;

namespace Cyletec.Tests
{
    public class JobTests
    {
        [Fact]
        public void DatabaseConverter_WritesEveryDataBaseAndTheSameImageAsBin()
        {
            var dir = NewFolder();
            Write(dir, "led.yml", LedYaml);
            File.WriteAllBytes(Path.Combine(dir, "beep.raw"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(dir, "chime.raw"), new byte[] { 4, 5 });
            // The two sounds land in different size classes, beep by default and chime as Medium;
            // slot 3 has a two-character non-ASCII tag, System owner and no LED, and slots 1 and 2
            // stay empty.
            Write(dir, "db.yml", "leds:\n  - {id: blink, file: led.yml, tag: LED1}\n"
                + "sounds:\n  - {id: beep, file: beep.raw}\n  - {id: chime, file: chime.raw, sizetype: Medium}\n"
                + "activities:\n  - {slotno: 0, tag: AC01, led: blink, sound: beep}\n  - {slotno: 3, tag: あい, owner: System, sound: chime}\n");

            var (code, output) = Run("DatabaseConverter", dir, "--yml", "db.yml", "--bin", "db.bin");

            Assert.True(code == 0, output);
            var hex = ReadHex(Path.Combine(dir, "db.hex"));
            // One attribute byte per slot from 0 to 3: the used slots 0 and 3 read 0x00 and the
            // gaps read 0xFF, the same rule RuleTests checks on ActivityDataBase.
            Assert.Equal(new byte[] { 0x00, 0xFF, 0xFF, 0x00 }, Bytes(hex, 0xFF044000, 4));
            // tag, crc, owner, led index, wave index, wave set
            Assert.Equal(new byte[] { 0x41, 0x43, 0x30, 0x31, 0xEF, 0xBE, 0xAD, 0xDE, 0, 0, 0, 0, 0, 0 }, Bytes(hex, 0xFF0441FC, 14));
            // Entries sit 32 bytes apart, so slot 3 starts 96 bytes in. Its tag takes four bytes
            // for two characters, owner is 1, the LED index is 0xFFFF for no LED, and the wave
            // index is 0 in wave set 1 although chime is the second sound, so wave indexes count
            // within a set.
            Assert.Equal(new byte[] { 0x82, 0xA0, 0x82, 0xA2, 0xEF, 0xBE, 0xAD, 0xDE, 1, 0xFF, 0xFF, 0, 0, 1 }, Bytes(hex, 0xFF0441FC + 3 * 32, 14));
            var led = DataBaseParameter.RgbLedEntryDataBase;
            Assert.Equal(0, hex[led.AttributeStartAddress]);
            // The LED entry begins with its four-byte tag; bytes 4 to 8 are not checked, and the
            // ten bytes from offset 9 must equal what LedPatternConverter writes for the same
            // YAML.
            Assert.Equal(Encoding.ASCII.GetBytes("LED1").Concat(LedBytes), Bytes(hex, led.EntryStartAddress, 4).Concat(Bytes(hex, led.EntryStartAddress + 9, 10)));
            Assert.Equal(new byte[] { 1, 2, 3 }, Bytes(hex, DataBaseParameter.WaveSmallEntryDataBase.EntryStartAddress, 3));
            Assert.Equal(new byte[] { 4, 5 }, Bytes(hex, DataBaseParameter.WaveMediumEntryDataBase.EntryStartAddress, 2));

            // db.bin must be the HEX image laid flat from its lowest to its highest written
            // address, with any unwritten address in between read as 0xFF.
            uint low = hex.Keys.Min();
            var expected = Enumerable.Range(0, (int)(hex.Keys.Max() + 1 - low)).Select(i => hex.TryGetValue(low + (uint)i, out var b) ? b : (byte)0xFF);
            Assert.Equal(expected, File.ReadAllBytes(Path.Combine(dir, "db.bin")));
        }

        [Fact]
        public void FactorySettingsGenerator_Empty_WritesYamlThatLoadsAsAllInvalid()
        {
            var dir = NewFolder();

            var (code, output) = Run("FactorySettingsGenerator", dir, "--empty");

            Assert.True(code == 0, output);
            var settings = YamlSerializableDocument<FactorySettings>.LoadFromFile(Path.Combine(dir, "Empty.FactorySettings.yml"));
            // All 680 bytes are 0xFF, so every field the empty document holds maps to 0xFF.
            Assert.Equal(Enumerable.Repeat((byte)0xFF, 680), settings.ToBinary());
        }

        [Fact]
        public void FactorySettingsGenerator_In_WritesImageWithFilesBesideTheYaml()
        {
            var dir = NewFolder();
            File.WriteAllBytes(Path.Combine(dir, "palma.bin"), new byte[] { 0xAA, 0xBB, 0xCC });
            File.WriteAllBytes(Path.Combine(dir, "sign.bin"), Enumerable.Range(0, 256).Select(i => (byte)i).ToArray());
            // The key path names a keys folder that is never made; the run still succeeds with
            // palma.bin found directly beside the YAML, so only the file name of that path is
            // used.
            Write(dir, "fs.yml", "ProductTypeMain: Palma\nProductTypeSub: PokeBall\nLvcCalibration: 16909060\n"
                + "PalmaCertificationPublicKeyFilePath: keys/palma.bin\nSfidaBdAddressSignatureFilePath: sign.bin\nContentId: 7\nSerialNumber: \"1234\"\n");

            var (code, output) = Run("FactorySettingsGenerator", dir, "--in", "fs.yml", "--hex", "out.hex");

            Assert.True(code == 0, output);
            var hex = ReadHex(Path.Combine(dir, "out.hex"));
            Assert.Equal(680, hex.Count);
            var image = Bytes(hex, 0xFF040000, 680);
            Assert.Equal(new byte[] { 1, 1 }, image[..2]);
            // LvcCalibration 16909060 is 0x01020304, stored low byte first as 4, 3, 2, 1; the
            // three bytes of palma.bin follow, and the byte after them is 0xFF.
            Assert.Equal(new byte[] { 4, 3, 2, 1, 0xAA, 0xBB, 0xCC, 0xFF }, image[68..76]);
            Assert.Equal(Enumerable.Range(0, 256).Select(i => (byte)i), image[132..388]);
            // Nothing in the YAML sets these 16 bytes, so they stay 0xFF; the Inspect test fills
            // the same range from --cert_key.
            Assert.Equal(Enumerable.Repeat((byte)0xFF, 16), image[388..404]);
            Assert.Equal(new byte[] { 7, 0, 0, 0 }, image[660..664]);
            // SerialNumber "1234" is padded on the left with '0' to the 16 ASCII characters that
            // end the image.
            Assert.Equal("0000000000001234", Encoding.ASCII.GetString(image[664..]));
        }

        [Fact]
        public void FactorySettingCreatorForInspect_StampsValuesIntoHashNamedHex()
        {
            var dir = NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "old"));
            Write(dir, "old/stale.hex", ":00000001FF\n");
            var yml = Write(dir, "fs.yml", "ProductTypeMain: Palma\n");
            var sign = string.Concat(Enumerable.Range(0, 256).Select(i => i.ToString("X2")));

            var (code, output) = Run("FactorySettingCreatorForInspect", dir,
                "--in", "fs.yml", "--bt_sign", sign, "--cert_key", "00112233445566778899AABBCCDDEEFF",
                "--contents_id", "0000ABCD", "--serial_num", "SN-0000000000001");

            Assert.True(code == 0, output);
            Assert.False(File.Exists(Path.Combine(dir, "old/stale.hex")));
            // The output name is the first six hex digits of the SHA-1 of the YAML file's bytes,
            // in lower case.
            var name = System.Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(File.ReadAllBytes(yml)))[..6].ToLower() + ".hex";
            var image = Bytes(ReadHex(Path.Combine(dir, name)), 0xFF040000, 680);
            Assert.Equal(1, image[0]);
            Assert.Equal(Enumerable.Range(0, 256).Select(i => (byte)i), image[132..388]);
            Assert.Equal(System.Convert.FromHexString("00112233445566778899AABBCCDDEEFF"), image[388..404]);
            // --contents_id 0000ABCD is read as the number 0xABCD and stored low byte first as CD
            // AB 00 00.
            Assert.Equal(new byte[] { 0xCD, 0xAB, 0, 0 }, image[660..664]);
            Assert.Equal("SN-0000000000001", Encoding.ASCII.GetString(image[664..]));
        }

        [Fact]
        public void FilledHexGenerator_FillsRangeUnderDefaultName()
        {
            var dir = NewFolder();

            // --address is read as hex and --size as decimal, so this covers 0x1000 to 0x10FF; the
            // file name shows the end as 0x1100, one past the last byte.
            var (code, output) = Run("FilledHexGenerator", dir, "--address", "1000", "--size", "256", "--fillData", "5A");

            Assert.True(code == 0, output);
            var hex = ReadHex(Path.Combine(dir, "FilledData_0x00001000-0x00001100_0x5A.hex"));
            Assert.Equal(Enumerable.Range(0x1000, 256).Select(a => (uint)a), hex.Keys.OrderBy(a => a));
            Assert.All(hex.Values, b => Assert.Equal(0x5A, b));
        }

        [Fact]
        public void HexViewer_ListsDataRecordsAcrossExtendedAndStartAddressRecords()
        {
            var dir = NewFolder();
            // Two extended linear address records, two data records, a start linear address record
            // of type 05 and the end record; the type 05 record gives no line of output.
            Write(dir, "in.hex", ":020000040800F2\n:0400000001020304F2\n:020000040801F1\n:02200000AABB79\n:04000005080001C12D\n:00000001FF\n");

            var (code, output) = Run("HexViewer", dir, "in.hex");

            Assert.Equal(0, code);
            var lines = output.Trim().Split('\n');
            Assert.Equal(new[] {
                "Address: 0x00000000 - 0x00000004, 0x0000 - 0x0000 (4 Byte)",
                "Address: 0x00012000 - 0x00012002, 0x0012 - 0x0012 (2 Byte)",
                "End of Record" }, lines);
        }

        [Fact]
        public void LedPatternConverter_WritesPatternUnderDefaultName()
        {
            var dir = NewFolder();
            Write(dir, "led.yml", LedYaml);

            var (code, output) = Run("LedPatternConverter", dir, "--in", "led.yml");

            Assert.True(code == 0, output);
            Assert.Equal(LedBytes, File.ReadAllBytes(Path.Combine(dir, "led.RgbLed.bin")));
        }

        [Fact]
        public void StaticSectionCreator_WritesSectionWithReversedValue()
        {
            var dir = NewFolder();

            var (code, output) = Run("StaticSectionCreator", dir, "0A1B2C3D4E5F");

            Assert.True(code == 0, output);
            var hex = ReadHex(Path.Combine(dir, "0A1B2C3D4E5F.hex"));
            Assert.Equal(40, hex.Count);
            var image = Bytes(hex, 0xFF000000, 40);
            Assert.Equal(new byte[] { 0x01, 0x08 }, image[..2]);
            // The six bytes of the argument appear in reverse order at bytes 21 to 26.
            Assert.Equal(new byte[] { 0x00, 0x5F, 0x4E, 0x3D, 0x2C, 0x1B, 0x0A, 0x02 }, image[20..28]);
            Assert.Equal(0x10, image[39]);
        }

        [Fact]
        public void SystemSaveDataGenerator_WritesSaveDataWithUnsetFieldsInvalid()
        {
            var dir = NewFolder();
            Write(dir, "save.yml", "StepCounts: 1000\nBuddy: MainNo1\nMuteSetting: MuteOff\n");

            var (code, output) = Run("SystemSaveDataGenerator", dir, "--in", "save.yml");

            Assert.True(code == 0, output);
            var hex = ReadHex(Path.Combine(dir, "save.hex"));
            Assert.Equal(47, hex.Count);
            var image = Bytes(hex, 0xFF041000, 47);
            // StepCounts 1000 is 0x03E8, stored low byte first as E8 03 00 00.
            Assert.Equal(new byte[] { 0xE8, 0x03, 0, 0, 0xFF }, image[..5]);
            Assert.Equal(new byte[] { 1, 0, 0, 0, 2, 0xFF }, image[16..22]);
            // Everything from byte 22 to the end of the 47-byte image stays 0xFF, since the YAML
            // sets nothing there.
            Assert.All(image[22..], b => Assert.Equal(0xFF, b));
        }

        public class Note : XmlSerializableDocument<Note>
        {
            public string Text { get; set; }
        }

        [Fact]
        public void XmlSerializableDocument_SavesLoadsAndChecksTheRoot()
        {
            var dir = NewFolder();
            var path = Path.Combine(dir, "note.xml");

            var saved = new Note { Text = "hello" }.SaveToFile(path);
            var loaded = Note.LoadFromFile(path);

            // SaveToFile returns the document, and both it and LoadFromFile record the path in
            // FileName; CanDeserialize is false for a file whose root element is Other.
            Assert.Equal(path, saved.FileName);
            Assert.Equal(path, loaded.FileName);
            Assert.Equal("hello", loaded.Text);
            Assert.True(Note.CanDeserialize(path));
            Assert.False(Note.CanDeserialize(Write(dir, "other.xml", "<Other />")));
        }

        [Fact]
        public void YamlSerializableDocument_SavesAndLoads()
        {
            var path = Path.Combine(NewFolder(), "save.yml");

            var saved = new SystemSaveData { StepCounts = 42, Buddy = SystemSaveData.BuddyType.Download }.SaveToFile(path);
            var loaded = SystemSaveData.LoadFromFile(path);

            Assert.Equal(path, saved.FileName);
            Assert.Equal(path, loaded.FileName);
            Assert.Equal(saved.ToByteArray(), loaded.ToByteArray());
        }
    }
}
