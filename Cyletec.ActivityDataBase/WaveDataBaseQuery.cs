/*
 * YAML query for one sound file: ComplementField resolves the file, infers the size class from its
 * length when sizetype is left out, and checks that the file fits that class. ToEntry repeats that
 * step and loads the whole file into a WaveEntryBase.
 */
using System;
using System.IO;

namespace Cyletec.ActivityDataBase
{
    using YamlDotNet.Serialization;

    public partial class DataBaseQueryDocument
    {
        public class WaveDataBaseQuery : QueryBase
        {
            [YamlMember(Alias = "file")]
            public string FilePath { get; set; }
            [YamlMember(Alias = "id")]
            public string Alias { get; set; }
            [YamlMember(Alias = "sizetype")]
            public WaveEntryBase.WaveSetType WaveSet { get; set; }

            public WaveDataBaseQuery()
            {
                this.FilePath = null;
                this.Alias = null;
                // Invalid means no sizetype was given, which tells ComplementField to infer one
                // from the file length.
                this.WaveSet = WaveEntryBase.WaveSetType.Invalid;
            }

            // DataBaseBuilder からも呼ぶので public 化
            public void ComplementField(string basePath)
            {
                string AbsBaseFilePath = ConvertToAbsolutePathFromBase(basePath, FilePath);

                // 指定したファイルが存在しない場合はエラー
                if (File.Exists(AbsBaseFilePath) == false)
                {
                    throw new Exception(string.Format("指定されたWAVEファイルが見つかりません。ファイルパス:{0}", AbsBaseFilePath));
                }


                // ファイルサイズから 保存場所を求める
                long FileLength = new FileInfo(AbsBaseFilePath).Length;
                // Only an unset class is inferred; e.g. a 10000-byte file becomes Medium, since it
                // is not below 8192 but is below 16384.
                if (WaveSet == WaveEntryBase.WaveSetType.Invalid)
                {
                    WaveSet = WaveEntryBase.GetAdaptWaveSetType((int)FileLength);
                }


                // sizetype に指定された最大サイズ指定を超えている場合はエラー
                var waveSetTypeMaxSize = WaveEntryBase.GetWaveSetTypeMaxSize(WaveSet);
                // An explicit sizetype is only checked: the same 10000-byte file with sizetype
                // Small throws here, and any file over 32768 bytes fails even after inference
                // picks Large.
                if (FileLength > waveSetTypeMaxSize)
                {
                    throw new Exception(string.Format("指定されたWAVEファイルが sizetype:{0} の 最大サイズ（{1} byte）を超えています。ファイルサイズ:{2} byte, ファイルパス:{3}", WaveSet, waveSetTypeMaxSize, FileLength, AbsBaseFilePath));
                } 
            }


            public WaveEntryBase ToEntry(string basePath)
            {
                // Once WaveSet is set a second call changes nothing, but it repeats the existence
                // and size checks.
                ComplementField(basePath);

                // ファイルサイズを求める
                string AbsBaseFilePath = ConvertToAbsolutePathFromBase(basePath, FilePath);
                long FileLength = new FileInfo(AbsBaseFilePath).Length;
                
                // ファイルの内容をそのまま Entry に格納して返す
                WaveEntryBase NewEntry = new WaveEntryBase(WaveSet, (int)FileLength);
                NewEntry.Data.WaveDataBytes = File.ReadAllBytes(AbsBaseFilePath);
                return NewEntry;
            }

        };
    }
}
