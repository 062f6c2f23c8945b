/*
 * Builds an activity entry from one YAML "activities" query, using the tag and owner from the
 * query and the LED pattern index, wave index and wave set type that the caller passes in.
 */
namespace Cyletec.ActivityDataBase
{
    using YamlDotNet.Serialization;

    public partial class DataBaseQueryDocument
    {
        public class ActivityDataBaseQuery : QueryBase
        {
            [YamlMember(Alias = "sound")]
            public string Sound { get; set; }
            [YamlMember(Alias = "led")]
            public string RgbLed { get; set; }

            /// <summary>
            /// Sound and RgbLed are not read here, so the entry gets only the indexes passed in.
            /// </summary>
            public ActivityEntry ToEntry(ushort rgbLedIndex, ushort waveIndex, WaveEntryBase.WaveSetType waveSetType)
            {
                // 格納内容を組み立てて返す
                ActivityEntry NewEntry = new ActivityEntry();
                // Tag is packed into four Shift_JIS bytes, and any extra characters are dropped.
                NewEntry.Data.Header.Tag = Utility.StringToUInt32(this.Tag);
                NewEntry.Data.Header.OwnerId = this.OwnerId;
                // Always a constant fixed value here, not a checksum calculated from the data.
                NewEntry.Data.Header.Crc32 = 0xdeadbeef;
                NewEntry.Data.WaveEntryIndex = waveIndex;
                NewEntry.Data.RgbLedPatternEntryIndex = rgbLedIndex;
                NewEntry.Data.WaveSet = waveSetType;
                return NewEntry;
            }
        };
    };

}
