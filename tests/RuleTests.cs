/*
 * Checks library classes directly, without starting a program: Intel HEX record text, splitting
 * and parsing, activity database slot layout, where the serializer puts a high slot, wave size
 * class limits, factory settings rules and LED pattern packing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyletec.ActivityDataBase;
using Cyletec.RgbLedPattern;
using HexUtility;
using Xunit;
using static Cyletec.Tests.ProgramRunner;

namespace Cyletec.Tests
{
    public class RuleTests
    {
        [Fact]
        public void IntelHexRecords_WriteTextWithChecksum()
        {
            // The checksum is the two's complement of the byte sum: 02+00+10+00+01+02 is 0x15, and
            // 0x100 - 0x15 is 0xEB.
            Assert.Equal(":020010000102EB", new IntelHex32.DataRecord(0x0010, new byte[] { 1, 2 }).ToString());
            // Here the sum 02+00+00+04+FF+04 is 0x109; only the low byte 0x09 counts, giving 0xF7.
            Assert.Equal(":02000004FF04F7", new IntelHex32.ExtendedLinearAddressRecord(0xFF04).ToString());
            Assert.Equal(":00000001FF", new IntelHex32.EndOfRecordRecord().ToString());
        }

        [Fact]
        public void IntelHexSave_SplitsAtSectorsAndUpperAddressChanges()
        {
            var path = Path.Combine(NewFolder(), "out.hex");
            var hex = new IntelHex32();
            hex.AddBinaryEntry(0x0000FFF0, Enumerable.Range(0, 0x30).Select(i => (byte)i).ToArray());
            hex.AddBinaryEntry(0x00000FF8, new byte[16]);
            hex.AddBinaryEntry(0x00020000, new byte[0]);

            // With 0x20-byte sectors, the block at 0x0FF8 splits at 0x1000 and the block at 0xFFF0
            // splits at 0x10000, where an extended linear address record starts the upper part;
            // records come out in address order, and the empty entry at 0x20000 yields no record.
            hex.SaveToFile(path, 0x20);

            var records = IntelHex32.HexParser.HexFileToRecords(path).Select(r => (r.Type, r.OffsetAddress, r.DataLength)).ToList();
            Assert.Equal(new[] {
                (IntelHex32.IntelHexRecord.RecordType.Data, (ushort)0x0FF8, (byte)8),
                (IntelHex32.IntelHexRecord.RecordType.Data, (ushort)0x1000, (byte)8),
                (IntelHex32.IntelHexRecord.RecordType.Data, (ushort)0xFFF0, (byte)0x10),
                (IntelHex32.IntelHexRecord.RecordType.ExtendedLinearAddress, (ushort)0, (byte)2),
                (IntelHex32.IntelHexRecord.RecordType.Data, (ushort)0x0000, (byte)0x20),
                (IntelHex32.IntelHexRecord.RecordType.EndOfRecord, (ushort)0, (byte)0) }, records);
            Assert.Equal(0x10, ReadHex(path)[0x00010000]);
        }

        [Fact]
        public void IntelHexParser_RefusesWrongChecksum()
        {
            // The right checksum for this record is F2, as in the HexViewer test; F3 is one off.
            var path = Write(NewFolder(), "bad.hex", ":0400000001020304F3\n");

            var error = Assert.Throws<Exception>(() => IntelHex32.HexParser.HexFileToRecords(path).ToList());

            Assert.Contains("チェックサムに不一致があります。", error.Message);
        }

        [Fact]
        public void ActivityDataBase_FillsGapsAndRenumbersOnSkipAndTake()
        {
            var db = new ActivityDataBase<EntryBase>();
            foreach (var slot in new[] { 1, 3, 6 }) db.Add(slot, new ActivityEntry());

            // Slots 1, 3 and 6 give seven attribute bytes for slots 0 to 6: 0x00 where an entry
            // exists and 0xFF in each gap.
            Assert.Equal(new byte[] { 0xFF, 0x00, 0xFF, 0x00, 0xFF, 0xFF, 0x00 }, db.GetAttributeByteArray());
            var entries = db.GetAllEntryCombinedByteArray();
            Assert.Equal(7 * 32, entries.Length);
            Assert.All(entries[..32], b => Assert.Equal(0xFF, b));
            Assert.All(entries[32..64], b => Assert.Equal(0x00, b));
            // Skip(3) keeps slots 3 and 6 and renumbers them 0 and 3; Take(3) keeps only slot 1,
            // whose number does not change.
            Assert.Equal(new[] { 0, 3 }, db.Skip(3).OrderByIndex().Select(e => e.Key));
            Assert.Equal(new[] { 1 }, db.Take(3).OrderByIndex().Select(e => e.Key));
            Assert.Equal(0, db.GetEmptyIndex(10));
        }

        [Fact]
        public void DataBaseSerializer_PutsEntriesPastMaxEntryNumberInRuntimeRegion()
        {
            var query = new DataBaseQueryDocument();
            query.ActivityDataBaseQueryList.Add(new DataBaseQueryDocument.ActivityDataBaseQuery { SlotNumber = 508, Tag = "RT" });
            var path = Path.Combine(NewFolder(), "db.hex");

            DataBaseSerializer.ConvertToIntelHex32(DataBaseBuilder.FromDataBaseQueryDocument(query)).SaveToFile(path, 0xF9);

            var hex = ReadHex(path);
            // Slot 508 lands at 0xFF3BD000 with attribute 0x00 and its tag "RT" padded with zeros
            // to four bytes at 0xFF3BD004, and nothing is written at 0xFF044000, where JobTests
            // reads the attributes.
            Assert.Equal(new byte[] { 0x00, 0x52, 0x54, 0x00, 0x00 }, Bytes(hex, 0xFF3BD000, 1).Concat(Bytes(hex, 0xFF3BD004, 4)));
            Assert.False(hex.ContainsKey(0xFF044000));
        }

        [Fact]
        public void WaveSizeClass_IsPickedFromFileLength()
        {
            // Limits: up to 8191 bytes is Small, 8192 to 16383 is Medium, 16384 and up is Large.
            Assert.Equal(WaveEntryBase.WaveSetType.Small, WaveEntryBase.GetAdaptWaveSetType(8191));
            Assert.Equal(WaveEntryBase.WaveSetType.Medium, WaveEntryBase.GetAdaptWaveSetType(8192));
            Assert.Equal(WaveEntryBase.WaveSetType.Medium, WaveEntryBase.GetAdaptWaveSetType(16383));
            Assert.Equal(WaveEntryBase.WaveSetType.Large, WaveEntryBase.GetAdaptWaveSetType(16384));
        }

        [Fact]
        public void FactorySettings_CutsLongSerialAndRefusesMissingFile()
        {
            var dir = NewFolder();
            var yml = Write(dir, "fs.yml", "SerialNumber: 0123456789ABCDEFXYZ\nManufactoringTestLogFilePath: log.bin\n");

            var settings = YamlSerializableDocument<FactorySettings>.LoadFromFile(yml);

            Assert.Equal("0123456789ABCDEF", settings.SerialNumber);
            // The serial is cut to 16 characters on load, while the missing log file only throws
            // once ToBinary reads it.
            Assert.Throws<FileNotFoundException>(() => settings.ToBinary());
        }

        [Fact]
        public void RgbLedPatternFormat_PacksNibblesAndKeepsFiveBitCounts()
        {
            var format = new RgbLedPatternFormat { Version = RgbLedPatternFormat.FormatType.Version0, Color = RgbLedPatternFormat.ColorType.Rgb12Bit, Repeat = 40 };
            for (int i = 0; i < 32; i++)
            {
                format.ColorNotes.Add(new RgbLedPatternFormat.ColorNote
                {
                    Duration = 1,
                    Color = new RgbLedPatternFormat.RgbColor { Red = 0x13, Green = 0xA, Blue = 5 },
                    Moduration = RgbLedPatternFormat.ModurationType.Linear,
                });
            }

            // 32 notes are refused; with 31 the count 0x1F still fits in five bits.
            Assert.Throws<Exception>(() => format.ToByteArray());
            format.ColorNotes.RemoveAt(0);
            byte[] bytes = format.ToByteArray();
            // Header: 0, total length 97 = 4 + 31 × 3, note count 0x1F, and repeat 40 kept to its
            // low five bits as 8. The first note packs duration 1, then green 0xA over the low
            // nibble 3 of red 0x13, then Linear 1 over blue 5.
            Assert.Equal(new byte[] { 0x00, 97, 0x1F, 0x08, 0x01, 0xA3, 0x15 }, bytes[..7]);
            Assert.Equal(97, bytes.Length);
        }
    }
}
