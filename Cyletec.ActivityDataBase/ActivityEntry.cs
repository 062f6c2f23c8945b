/*
 * Activity entry whose packed record holds the shared header, the RGB LED pattern slot, the wave
 * slot and the wave size class, turned into bytes by the base class through GetEntryData.
 */
namespace Cyletec.ActivityDataBase
{
    using System.Runtime.InteropServices;

    // ActivityDataBaseに格納する一エントリ分のデータを扱うクラスです
    public class ActivityEntry : EntryBase
    {
        // このクラスで定義されている EntrySet 構造体の最大サイズです（バイト）
        public const int SizeByteMax = DataBaseParameter.ActivityEntrySizeMax;

        // Activityエントリの固有定義です
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EntrySet
        {
            public Header Header;
            public ushort RgbLedPatternEntryIndex;
            public ushort WaveEntryIndex;
            public WaveEntryBase.WaveSetType WaveSet;
        }

        // Activityエントリの固有定義インスタンスです
        public EntrySet Data = new EntrySet();

        public ActivityEntry()
        {
            EntrySizeMax = SizeByteMax;
            // With Pack = 1 this is 9 header bytes plus 2 + 2 + 1, so 14, while EntrySizeMax stays
            // 32 and the rest of each slot is padding.
            EntrySize = Marshal.SizeOf(Data);
        }

        protected override object GetEntryData()
        {
            return Data;
        }
    }
}
