/*
 * Fields shared by every YAML query: an optional slot number, and the tag and owner that end up in
 * the entry header.
 */
namespace Cyletec.ActivityDataBase
{
    using YamlDotNet.Serialization;

    public partial class DataBaseQueryDocument
    {
        public class QueryBase
        {
            // シリアルフラッシュ内のインデックス指定です
            [YamlMember(Alias = "slotno")]
            public int? SlotNumber { get; set; }

            // ActivityEntry / RgbLedPatternEntry で定義されている EntrySet.Header に格納する内容です
            [YamlMember(Alias = "tag")]
            public string Tag { get; set; }

            [YamlMember(Alias = "owner")]
            public EntryBase.OwnerId OwnerId { get; set; }
        }
    }
}
