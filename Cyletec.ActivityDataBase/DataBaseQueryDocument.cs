/*
 * Root YAML document for the builder, with three lists keyed leds, sounds and activities, plus a
 * path helper shared by the nested query classes declared in the other partial parts.
 */
using System.Collections.Generic;
using System.IO;
using YamlDotNet.Serialization;

namespace Cyletec.ActivityDataBase
{
    // 直列化及び　本ヘルパクラスを直接利用することを考慮し public
    public partial class DataBaseQueryDocument : YamlSerializableDocument<DataBaseQueryDocument>
    {
        // クエリーを格納するリストのルートを指す変数です
        [YamlMember(Alias = "leds")]
        public List<RgbLedPatternDataBaseQuery> RgbLedPatternQueryList { get; set; }
        [YamlMember(Alias = "sounds")]
        public List<WaveDataBaseQuery> WaveDataBaseQueryList { get; set; }
        [YamlMember(Alias = "activities")]
        public List<ActivityDataBaseQuery> ActivityDataBaseQueryList { get; set; }

        public DataBaseQueryDocument()
        {
            // Lists start empty, so a YAML file that omits a section still gives the builder an
            // empty list to iterate.
            ActivityDataBaseQueryList = new List<ActivityDataBaseQuery>();
            WaveDataBaseQueryList = new List<WaveDataBaseQuery>();
            RgbLedPatternQueryList = new List<RgbLedPatternDataBaseQuery>();
        }

        // 入力パスを基準ファイルのディレクトリからの相対パスとして解釈した絶対パスを返します
        // 例：ベースファイル, 入力パス -> 絶対パス
        // 例：xxx.yml, 10_hoge/file.bgpat -> /home/user/project/10_hoge/file.bgpat
        private static string ConvertToAbsolutePathFromBase(string BaseFilePath, string InputPath)
        {
            // GetFullPath first resolves a relative base against the current directory; if
            // InputPath is already rooted, Path.Combine returns it unchanged.
            return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(BaseFilePath)), InputPath);
        }
    }
}
