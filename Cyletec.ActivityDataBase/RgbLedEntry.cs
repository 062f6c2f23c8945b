/*
 * RGB LED pattern entry: a packed header followed by variable-length pattern bytes, serialized by
 * concatenating the marshaled header with the raw pattern and padding with 0xFF to the 128-byte
 * slot.
 */
namespace Cyletec.ActivityDataBase
{
    using System.Linq;
    using System.Runtime.InteropServices;

    // RgbLedDataBaseに格納する一エントリ分のデータを扱うクラスです
    public class RgbLedEntry : EntryBase
    {
        // このクラスで定義されている EntrySet 構造体の最大サイズです（バイト）
        public const int SizeByteMax = DataBaseParameter.RgbLedEntrySizeMax;

        // RgbLedPatternエントリの固有定義です
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EntrySet
        {
            public Header Header;
            public byte[] RgbLedPatternBytes;
        };

        // RgbLedエントリの固有定義インスタンスです
        public EntrySet Data = new EntrySet();

        public RgbLedEntry(int rgbLedDataSize)
        {
            EntrySizeMax = SizeByteMax;
            // 9 header bytes plus the pattern length, e.g. 109 for a 100-byte pattern.
            EntrySize = Marshal.SizeOf(Data.Header)+rgbLedDataSize;
        }

        protected override object GetEntryData()
        {
            return Data;
        }

        public override byte[] ToByteArray()
        {
            return Utility.StructureToByteArray(Data.Header, Marshal.SizeOf(Data.Header)).Concat(Data.RgbLedPatternBytes).ToArray();
        }

        public override byte[] ToByteArray(int sizeWithPadding)
        {
            var rgbLedBytes = ToByteArray();
            // Pads up to EntrySizeMax with 0xFF: a 109-byte entry gets 19 bytes to reach 128,
            // while a pattern over 119 bytes makes the padding size negative and NewInvalidBytes
            // throws.
            return rgbLedBytes.Concat(Utility.NewInvalidBytes(EntrySizeMax - rgbLedBytes.Length)).ToArray();
        }
    }
}
