/*
 * Turns a parsed query document into five in-memory databases: activities, RGB LED patterns, and
 * small, medium and large waves. The static factory constructs the builder and runs
 * BuildAllDataBase, which processes RGB LED and wave queries first so that their aliases and file
 * paths are recorded in the two alias dictionaries, then resolves each activity's references
 * through those dictionaries. GetDataBase picks the target database from the query's runtime type,
 * and for waves from its size class, which ComplementField must fill in before that lookup. Any
 * invalid query aborts the whole build with an exception.
 */
using System;
using System.Collections.Generic;

namespace Cyletec.ActivityDataBase
{
    using WaveId = Tuple<WaveEntryBase.WaveSetType, int>;

    // DataBaseQuery編集したデータベースの原型
    // 物理フォーマットはActivityDataBaseの派生クラスで定義する
    public class DataBaseBuilder
    {
        // IndexMax 初期設定時の 指定なしを定義するための定数です
        private const int IndexMax = ushort.MaxValue;

        // 構築時に利用するクエリーのデータベースです
        private DataBaseQueryDocument IntermediateDataBaseQuerys;

        // 格納するデータベースの定義です
        public ActivityDataBase<EntryBase> ActivityDataBase = new ActivityDataBase<EntryBase>();
        public ActivityDataBase<EntryBase> RgbLedDataBase = new ActivityDataBase<EntryBase>();
        public ActivityDataBase<EntryBase> WaveSmallDataBase = new ActivityDataBase<EntryBase>();
        public ActivityDataBase<EntryBase> WaveMediumDataBase = new ActivityDataBase<EntryBase>();
        public ActivityDataBase<EntryBase> WaveLargeDataBase = new ActivityDataBase<EntryBase>();

        // alias から index を求めるための辞書
        private Dictionary<string, int> RgbLedAliasDictionary = new Dictionary<string, int>();
        // alias から WaveSetType と index を求めるための辞書
        private Dictionary<string, WaveId> WaveAliasDictionary = new Dictionary<string, WaveId>();

        // データベースの格納と、エイリアスとの対応のため、各データベースのクエリーを必要としているので
        // コンストラクタの引数にクエリーを渡して、そちらを見て構築できるようにしています
        // また、wave と RGBLED は activity で参照されうるので
        // activity の解析前に wave と RGBLED の解析を済ませておく必要もあります
        private DataBaseBuilder(DataBaseQueryDocument dataBaseQueryDocument)
        {
            this.IntermediateDataBaseQuerys = dataBaseQueryDocument;
        }

        // IntermediateDataBaseQuerys に登録された内容から各データベースを構築する
        private void BuildAllDataBase()
        {
            // 解析にalias情報を利用するのでrgbled,waveの順に解析してからactivityを解析する
            BuildRgbLedDataBase(IntermediateDataBaseQuerys.RgbLedPatternQueryList);
            BuildWaveDataBase(IntermediateDataBaseQuerys.WaveDataBaseQueryList);
            BuildActivityDataBase(IntermediateDataBaseQuerys.ActivityDataBaseQueryList);
        }

        // Activityデータベースの解析
        private void BuildActivityDataBase(List<DataBaseQueryDocument.ActivityDataBaseQuery> activityDataBaseQueryList)
        {
            foreach (var Query in activityDataBaseQueryList)
            {
                // Activities must give an explicit slot; a missing slotno throws here.
                if (Query.SlotNumber == null)
                {
                    throw new Exception("'slotno' が指定されていない Activity が存在します。");
                }

                // 参照の指定がないものは無効値のままにする
                ushort RgbLedPatternEntry = ushort.MaxValue;
                // ushort.MaxValue and WaveSetType.Invalid (0xFF) mark an absent reference in the
                // packed entry.
                WaveEntryBase.WaveSetType WaveSetType = WaveEntryBase.WaveSetType.Invalid;
                ushort WaveEntryIndex = ushort.MaxValue;
                // エイリアスから index 情報 を登録する
                if (string.IsNullOrEmpty(Query.RgbLed) == false)
                {
                    // Alias and file path are both registered as keys, so either works here; an
                    // unknown name throws KeyNotFoundException, and the slot is narrowed to
                    // ushort.
                    RgbLedPatternEntry = (ushort)RgbLedAliasDictionary[Query.RgbLed];
                }
                if (string.IsNullOrEmpty(Query.Sound) == false)
                {
                    // Size class and slot come from the same wave registration, so the activity
                    // points into the right one of the three wave databases.
                    WaveSetType = WaveAliasDictionary[Query.Sound].Item1;
                    WaveEntryIndex = (ushort)WaveAliasDictionary[Query.Sound].Item2;
                }

                // 情報からEntryを格納処理する
                ActivityEntry NewEntry = Query.ToEntry(RgbLedPatternEntry, WaveEntryIndex,WaveSetType);
                var DataBase = GetDataBase(Query);
                // Dictionary.Add throws if two activities share a slotno.
                DataBase.Add(Query.SlotNumber ?? DataBase.GetEmptyIndex(IndexMax), NewEntry);
            }
        }

        // RGBLEDデータベースの解析
        private void BuildRgbLedDataBase(List<DataBaseQueryDocument.RgbLedPatternDataBaseQuery> rgbLedPatternQueryList)
        {
            foreach (var Query in rgbLedPatternQueryList)
            {
                var DataBase = GetDataBase(Query);
                // Without slotno the lowest slot free at that moment is taken, so YAML order
                // matters: explicit slots {0, 2} followed by an unnumbered entry give it 1, but an
                // unnumbered entry listed before a later explicit slotno 0 takes 0 and the later
                // Add throws.
                var SlotIndex = Query.SlotNumber ?? DataBase.GetEmptyIndex(IndexMax);

                // エイリアスから 場所 情報 を登録する
                if (string.IsNullOrEmpty(Query.Alias) == false)
                {
                    // Alias and file path map to the same slot; Dictionary.Add throws when either
                    // key repeats, including the same file listed twice.
                    RgbLedAliasDictionary.Add(Query.Alias, SlotIndex);
                }
                if (string.IsNullOrEmpty(Query.FilePath) == false)
                {
                    RgbLedAliasDictionary.Add(Query.FilePath, SlotIndex);
                }
                else
                {
                    throw new Exception("RGBLEDパターンファイルが指定されていないエントリが存在します。");
                }

                // 情報からEntryを格納処理する
                RgbLedEntry NewEntry = Query.ToEntry(IntermediateDataBaseQuerys.FileName);
                RgbLedDataBase.Add(SlotIndex, NewEntry);
            }
        }

        // Waveデータベースの解析
        private void BuildWaveDataBase(List<DataBaseQueryDocument.WaveDataBaseQuery> waveDataBaseQueryList)
        {
            foreach (var Query in waveDataBaseQueryList)
            {
                // ファイルから sizetype を補完する
                Query.ComplementField(IntermediateDataBaseQuerys.FileName);

                // 該当データベースインスタンス取得
                var DataBase = GetDataBase(Query);
                // ComplementField has already replaced an unset size class with one chosen from
                // the file length, which GetDataBase needs because GetWaveDataBase throws for
                // Invalid. Slots are counted per size class, so a small and a large wave can both
                // sit in slot 0.
                var SlotIndex = Query.SlotNumber ?? DataBase.GetEmptyIndex(IndexMax);

                // エイリアスから index 情報 を登録する
                if (string.IsNullOrEmpty(Query.Alias) == false)
                {
                    // The tuple keeps the size class with the slot, since a wave slot number
                    // identifies an entry only within one of the three wave databases.
                    WaveAliasDictionary.Add(Query.Alias, Tuple.Create(Query.WaveSet, SlotIndex));
                }
                if (string.IsNullOrEmpty(Query.FilePath) == false)
                {
                    WaveAliasDictionary.Add(Query.FilePath, Tuple.Create(Query.WaveSet, SlotIndex));
                }
                else
                {
                    throw new Exception("WAVEファイルが指定されていないエントリが存在します。");
                }

                // 情報からEntryを格納処理する
                WaveEntryBase NewEntry = Query.ToEntry(IntermediateDataBaseQuerys.FileName);
                // ToEntry reruns ComplementField and reads the whole file into the entry.
                DataBase.Add(SlotIndex, NewEntry);
            }
        }

        // 引数に渡されるクエリーの型から各種データベースのインスタンスを取得する
        private ActivityDataBase<EntryBase> GetDataBase(DataBaseQueryDocument.QueryBase query)
        {
            // クエリから 該当するデータベースインスタンスを取得する
            if (query is DataBaseQueryDocument.ActivityDataBaseQuery)
            {
                return ActivityDataBase;
            }
            if (query is DataBaseQueryDocument.RgbLedPatternDataBaseQuery)
            {
                return RgbLedDataBase;
            }
            if (query is DataBaseQueryDocument.WaveDataBaseQuery)
            {
                var waveQuery = (DataBaseQueryDocument.WaveDataBaseQuery)query;

                // Waveは３種類なので WaveSetType から求める
                return GetWaveDataBase(waveQuery.WaveSet);
            }

            throw new Exception(string.Format("不明な型の DataBaseQuery {0}", query.GetType().FullName));
        }

        private ActivityDataBase<EntryBase> GetWaveDataBase(WaveEntryBase.WaveSetType waveSetType)
        {
            // Invalid and any undefined value fall to the default branch and throw.
            switch (waveSetType)
            {
                case WaveEntryBase.WaveSetType.Small:
                    return this.WaveSmallDataBase;

                case WaveEntryBase.WaveSetType.Medium:
                    return this.WaveMediumDataBase;

                case WaveEntryBase.WaveSetType.Large:
                    return this.WaveLargeDataBase;

                default:
                    throw new Exception(string.Format("不明な WaveSetType が指定されました。: {0}", waveSetType));
            }
        }

        // 呼び出し側ではDataBaseQueryからインスタンスを作る関数だけ参照できればいいのでスタティック化
        public static DataBaseBuilder FromDataBaseQueryDocument(DataBaseQueryDocument dataBaseQueryDocument)
        {
            // The constructor is private, so this factory is the way to get a builder, and it
            // returns one fully built or throws.
            DataBaseBuilder DataBaseBuilder = new DataBaseBuilder(dataBaseQueryDocument);
            DataBaseBuilder.BuildAllDataBase();
            return DataBaseBuilder;
        }
    }
}
