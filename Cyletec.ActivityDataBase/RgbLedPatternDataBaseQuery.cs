/*
 * YAML query for one RGB LED pattern, whose ToEntry loads the pattern file relative to the YAML
 * file and packs it with the header fields into an RgbLedEntry.
 */
using System;
using System.IO;
namespace Cyletec.ActivityDataBase
{
    using YamlDotNet.Serialization;
    using Cyletec.RgbLedPattern;

    public partial class DataBaseQueryDocument
    {
        public class RgbLedPatternDataBaseQuery : QueryBase
        {
            [YamlMember(Alias = "file")]
            public string FilePath { get; set; }

            [YamlMember(Alias = "id")]
            public string Alias { get; set; }

            // FilePath は basePath のファイルがあるディレクトリからの相対パスで書く想定になっている
            public RgbLedEntry ToEntry(string basePath)
            {
                // The builder rejects queries without a file before calling this, so FilePath is
                // set here.
                string AbsBaseFilePath = ConvertToAbsolutePathFromBase(basePath, FilePath);

                // 指定したファイルが存在しない場合はエラー
                if (File.Exists(AbsBaseFilePath) == false)
                {
                    throw new Exception(string.Format("指定されたRGBLEDパターンファイルが見つかりません。ファイルパス:{0}", AbsBaseFilePath));
                }

                // ファイルを読み込んでバイト列に変換し、Entryに格納する
                byte[] RgbLedPatternBytes = RgbLedPatternFormat.LoadFromFile(AbsBaseFilePath).ToByteArray();
                RgbLedEntry NewEntry = new RgbLedEntry(RgbLedPatternBytes.Length);
                // Tag becomes the first 4 Shift_JIS bytes of the string, zero-padded and read as a
                // uint.
                NewEntry.Data.Header.Tag = Utility.StringToUInt32(this.Tag);
                NewEntry.Data.Header.OwnerId = this.OwnerId;
                NewEntry.Data.Header.Crc32 = 0xdeadbeef;
                NewEntry.Data.RgbLedPatternBytes = RgbLedPatternBytes;

                return NewEntry;
            }
        };
    };
}
