/*
 * Computes the serial flash layout: each DataBaseParameter describes one region as an attribute
 * table of one byte per slot followed by fixed-size entry slots, and derives its addresses from
 * start address, slot size and slot count. The static constructor chains the regions so each
 * starts at the previous EndAddress, in the order activity, RGB LED, sound, small, medium and
 * large wave. The three runtime regions then each start at the first 4 KiB sector boundary at or
 * after the end of the region before them. Because each step reads EndAddress of the region just
 * created, the order of assignments in the static constructor matters.
 */
namespace Cyletec.ActivityDataBase
{
    // 連続して配置になることを前提に、配置のサイズ、その位置、インデックス順に変数を
    // 紐づけ、変数同士を計算することでデータベーススタートアドレス、終了アドレス、
    // データの全長等を、プログラム保守しやすい形で、かつ変数で呼び出し可能な形にした
    public class DataBaseParameter
    {
        // SerialFlashのセクターサイズ
        public const uint SerialFlashSectorSize = 4*1024;
        // ActivityDataBaseSectionの開始アドレス
        public const uint ActivityDataBaseSectionStartAddress = 0xFF044000;
        public const int AttributeSize = 1;

        // ActivityDataBase、RGBLED、RGBLEDPatternのデータベース全体サイズの定義です
        public const uint DataBaseConfigSizeMax = 0x1000;

        // ActivityエントリごとのByte数
        public const int ActivityEntrySizeMax = 32;
        // ActivityDataBaseに登録可能な最大Activity個数
        // Activity１個にAttribute1Byte
        // ベースの1ページ4096Byteから引算する
        public const int ActivityEntryMaxCount = 508;

        // RgbLedエントリごとのByte数
        public const int RgbLedEntrySizeMax = 128;
        // RgbLedDataBaseに登録可能な最大RGBLED個数
        // RGBLED１個にAttribute1Byte
        // ベースの1ページ4096Byteから引算する
        public const int RgbLedEntryMaxCount = 508;

        // シリアルフラッシュ上の SoundDataBase 管理エントリ一つ分で使用している最大サイズ(byte 単位)
        public const uint SoundEntrySizeMax = 32;
        // シリアルフラッシュ上の SoundDataBase に格納可能な最大数
        public const uint SoundEntryMaxCount = 512;

        // シリアルフラッシュ上の WaveDataBase 管理エントリ一つ分で使用している最大サイズ(byte 単位)
        public const int WaveSmallEntrySizeMax = 8192;
        // シリアルフラッシュ上の WaveDataBase に格納可能な最大数
        public const int WaveSmallEntryMaxCount = 64;


        // シリアルフラッシュ上の WaveDataBase 管理エントリ一つ分で使用している最大サイズ(byte 単位)
        public const int WaveMediumEntrySizeMax = 16384;
        // シリアルフラッシュ上の WaveDataBase に格納可能な最大数 
        public const int WaveMediumEntryMaxCount = 128;

        // シリアルフラッシュ上の WaveDataBase 管理エントリ一つ分で使用している最大サイズ(byte 単位)
        public const int WaveLargeEntrySizeMax = 32768;
        // シリアルフラッシュ上の WaveDataBase に格納可能な最大数
        // ベースの1ページ4096Byteから引算する
        public const int WaveLargeEntryMaxCount = 4096/144; // 28

        // ActivityDataBaseの最大実行時格納数
        public const int RuntimeDataBaseEntryMaxCount = 4;
        // ActivityDataBaseの最大実行時Entryサイズ
        public const int RuntimeActivityEntrySizeMax = 32;
        // ActivityDataBaseの最大実行時格納数
        public const int RuntimeActivityEntryMaxCount = RuntimeDataBaseEntryMaxCount;

        // RGBLEDDataBaseの最大実行時Entryサイズ
        public const int RuntimeRgbLedEntrySizeMax = 128;
        // RGBLEDDataBaseの最大実行時格納数
        public const int RuntimeRgbLedEntryMaxCount = RuntimeDataBaseEntryMaxCount;

        // SoundDataBaseの最大実行時Entryサイズ
        // WaveLargeEntrySizeMax と同値の 0x8000 のままにしてます
        public const int RuntimeWaveLargeEntrySizeMax = 32768; // 0x8000
        // SoundDataBaseの最大実行時格納数
        public const int RuntimeWaveLargeEntryMaxCount = RuntimeDataBaseEntryMaxCount;

        // プロパティにしたのはget利用したいから
        public uint StartAddress { get; private set; }
        public uint MaxEntryNumber { get; private set; }
        public uint MaxEntrySize { get; private set; }

        public uint EndAddress
        {
            // Example for the activity region starting at S: attributes take 508 bytes and entries
            // 32 × 508 = 16256, so EndAddress is S + 16764 (0x417C).
            get { return EntryStartAddress + EntryTotalSize; }
        }

        public uint AttributeStartAddress
        {
            get { return this.StartAddress; }
        }

        public uint AttributeTotalSize
        {
            // One attribute byte per slot, matching the table built by
            // ActivityDataBase.GetAttributeByteArray.
            get { return this.MaxEntryNumber; }
        }

        public uint EntryStartAddress
        {
            get { return AttributeStartAddress + AttributeTotalSize; }
        }

        public uint EntryTotalSize
        {
            get
            {
                // uint multiplication; the large wave region, for instance, is 32768 × 28 = 917504
                // bytes.
                return this.MaxEntrySize * this.MaxEntryNumber;
            }
        }

        // 実行時のDataBaseの配置情報との紐づけ
        public DataBaseParameter RunTimeParameter { get; private set; }

        // 各DataBaseの定義を記載しています
        static DataBaseParameter()
        {
            // ActivityDataBaseの配置情報を定義する
            ActivityDataBase = new DataBaseParameter(
                ActivityDataBaseSectionStartAddress,
                ActivityEntrySizeMax,
                ActivityEntryMaxCount
                );

            // RgbLedDataBaseの配置情報を定義する
            RgbLedEntryDataBase = new DataBaseParameter(
                ActivityDataBase.EndAddress,
                RgbLedEntrySizeMax,
                RgbLedEntryMaxCount
                );

            // Sound
            SoundEntryDataBase = new DataBaseParameter(
                RgbLedEntryDataBase.EndAddress,
                SoundEntrySizeMax,
                SoundEntryMaxCount
                );

            // WaveSmall
            WaveSmallEntryDataBase = new DataBaseParameter(
                SoundEntryDataBase.EndAddress,
                WaveSmallEntrySizeMax,
                WaveSmallEntryMaxCount
                );

            // WaveMedium
            WaveMediumEntryDataBase = new DataBaseParameter(
                WaveSmallEntryDataBase.EndAddress,
                WaveMediumEntrySizeMax,
                WaveMediumEntryMaxCount
                );

            // WaveLarge
            WaveLargeEntryDataBase = new DataBaseParameter(
                WaveMediumEntryDataBase.EndAddress,
                WaveLargeEntrySizeMax,
                WaveLargeEntryMaxCount
                );

            // プログラム実行時のDataBase格納場所は、終了アドレス以降のセクター先頭なので、
            // 終了アドレスを算出してから、引数設定する
            RuntimeActivityDataBase = new DataBaseParameter(
                AlignUp(WaveLargeEntryDataBase.EndAddress, SerialFlashSectorSize),
                RuntimeActivityEntrySizeMax,
                RuntimeActivityEntryMaxCount
                );
            // Each runtime region has 4 slots; the activity one spans 4 + 4 × 32 = 132 bytes, so
            // AlignUp moves this region to the start of the following sector rather than directly
            // after it.
            RuntimeRgbLedDataBase = new DataBaseParameter(
                AlignUp(RuntimeActivityDataBase.EndAddress, SerialFlashSectorSize),
                RuntimeRgbLedEntrySizeMax,
                RuntimeRgbLedEntryMaxCount
                );
            RuntimeWaveLargeDataBase = new DataBaseParameter(
                AlignUp(RuntimeRgbLedDataBase.EndAddress, SerialFlashSectorSize),
                RuntimeWaveLargeEntrySizeMax,
                RuntimeWaveLargeEntryMaxCount
                );

            // 各DataBaseに実行時のDataBaseを紐づける
            ActivityDataBase.RunTimeParameter = RuntimeActivityDataBase;
            // Only these three regions get a runtime counterpart; RunTimeParameter of the sound
            // and the small and medium wave regions stays null.
            RgbLedEntryDataBase.RunTimeParameter = RuntimeRgbLedDataBase;
            WaveLargeEntryDataBase.RunTimeParameter = RuntimeWaveLargeDataBase;
        }

        /// <summary>
        /// Assigned once in the static constructor above, which the runtime runs before any of them
        /// is first read.
        /// </summary>
        public static readonly DataBaseParameter ActivityDataBase;
        public static readonly DataBaseParameter RgbLedEntryDataBase;
        public static readonly DataBaseParameter SoundEntryDataBase;
        public static readonly DataBaseParameter WaveSmallEntryDataBase;
        public static readonly DataBaseParameter WaveMediumEntryDataBase;
        public static readonly DataBaseParameter WaveLargeEntryDataBase;

        // 実行時のDataBaseの配置情報
        public static readonly DataBaseParameter RuntimeActivityDataBase;
        public static readonly DataBaseParameter RuntimeRgbLedDataBase;
        public static readonly DataBaseParameter RuntimeWaveLargeDataBase;

        public DataBaseParameter(uint startAddress, uint maxEntrySize, uint maxEntryNumber)
        {
            // Leaves RunTimeParameter null; the static constructor sets it afterwards through the
            // private setter.
            Initialize(startAddress, maxEntrySize, maxEntryNumber, null);
        }

        public DataBaseParameter(uint startAddress, uint maxEntrySize, uint maxEntryNumber, DataBaseParameter runtimeParamter)
        {
            Initialize(startAddress, maxEntrySize, maxEntryNumber, runtimeParamter);
        }

        // 配置情報を設定する
        public void Initialize(uint startAddress, uint maxEntrySize, uint maxEntryNumber, DataBaseParameter runtimeParamter)
        {
            // Only stores the values; every address property is recomputed on each read, so
            // calling Initialize again moves this instance's derived addresses but not those of
            // regions already chained from it.
            this.StartAddress = startAddress;
            this.MaxEntryNumber = maxEntryNumber;
            this.MaxEntrySize = maxEntrySize;
            this.RunTimeParameter = runtimeParamter;
        }


        // offset を align の倍数に切り上げる
        public static uint AlignUp(uint offset, uint align)
        {
            // Rounds up by adding align - 1 and clearing the low bits, which works only when align
            // is a power of two; e.g. AlignUp(0x1001, 0x1000) = 0x2000 and AlignUp(0x2000, 0x1000)
            // = 0x2000.
            return (offset + (align - 1)) & ~(align - 1);
        }
    }
}
