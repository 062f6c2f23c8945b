/*
 * Wave entry holding a whole sound file as raw bytes, with a size class that fixes its slot size
 * at 8192, 16384 or 32768 bytes. Static helpers map a class to its maximum and a file length to
 * the smallest fitting class, and the overrides write the file bytes padded with 0xFF to the slot
 * size.
 */
namespace Cyletec.ActivityDataBase
{
    using System.Linq;
    using System.Runtime.InteropServices;

    // WaveDataBaseに格納するエントリ
    // WaveSmallEntry / WaveMediumEntry / WaveLargeEntry の共通処理を持つクラス
    public class WaveEntryBase : EntryBase
    {
        // このクラスによって定義されている、SmallWaveなどのデータベース格納最大量
        public const int WaveSetSmallSizeMax = DataBaseParameter.WaveSmallEntrySizeMax;
        public const int WaveSetMediumSizeMax = DataBaseParameter.WaveMediumEntrySizeMax;
        public const int WaveSetLargeSizeMax = DataBaseParameter.WaveLargeEntrySizeMax;

        // SmallWaveなどの種類指定情報
        public enum WaveSetType : byte
        {
            Small = 0,
            Medium,
            Large,
            /// <summary>
            /// 0xFF is the value the builder writes into activity entries that have no sound.
            /// </summary>
            Invalid = 0xff
        };

        // Waveエントリの固有定義です
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EntrySet
        {
            public byte[] WaveDataBytes;
        };

        // Waveエントリの固有定義インスタンスです
        public EntrySet Data = new EntrySet();

        public WaveSetType WaveSet { get; protected set; }

        public WaveEntryBase(WaveSetType waveSetType, int entrySize)
        {
            this.WaveSet = waveSetType;
            this.EntrySizeMax = GetWaveSetTypeMaxSize(waveSetType);
            this.EntrySize = entrySize;
        }

        // WaveSetType の 最大格納量を WaveSetType 単位で求める
        public static int GetWaveSetTypeMaxSize(WaveSetType waveSetType)
        {
            switch (waveSetType)
            {
                case WaveSetType.Small:
                    return WaveSetSmallSizeMax;

                case WaveSetType.Medium:
                    return WaveSetMediumSizeMax;

                case WaveSetType.Large:
                    return WaveSetLargeSizeMax;

                default:
                    // Invalid yields 0, so a wave with no size class has room for no bytes.
                    return 0;
            }
        }

        // 指定された waveSize が入る 最適な WaveSetType を求める
        public static WaveSetType GetAdaptWaveSetType(int waveSize)
        {
            // Strict comparisons: a file of exactly 8192 bytes is placed in Medium, and anything
            // from 16384 bytes up is Large, even past its limit.
            if (waveSize < WaveSetSmallSizeMax)
            {
                return WaveSetType.Small;
            }
            if (waveSize < WaveSetMediumSizeMax)
            {
                return WaveSetType.Medium;
            }
            return WaveSetType.Large;
        }

        protected override object GetEntryData()
        {
            return Data;
        }

        public override byte[] ToByteArray()
        {
            // Returns the stored array itself, not a copy.
            return this.Data.WaveDataBytes;
        }

        public override byte[] ToByteArray(int sizeWithPadding)
        {
            var waveDataBytes = this.Data.WaveDataBytes;
            // A 5000-byte Small wave gets 3192 bytes of 0xFF to fill its 8192-byte slot.
            return waveDataBytes.Concat(Utility.NewInvalidBytes(EntrySizeMax - waveDataBytes.Length)).ToArray();
        }
    }
}
