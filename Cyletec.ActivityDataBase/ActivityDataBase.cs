/*
 * Holds entries keyed by slot index in a dictionary and flattens them into two flash images: a
 * one-byte-per-slot attribute table and a concatenated entry area. Both serializers walk the
 * entries in ascending index order from OrderByIndex and fill each unused slot with 0xFF bytes.
 * Slot n therefore lands at byte n of the attributes, and at n times the entry size in the entry
 * area when every entry writes its EntrySizeMax bytes. Skip and Take return new instances over the
 * same entry objects, re-keyed or filtered, to cut a database into index ranges.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.ActivityDataBase
{
    // このクラスは、Index と Entry の対応を保持し、
    // Attribute のバイト列と、Entry を結合したバイト列を生成します
    // Index の空いている部分は 0xff で埋めます
    public class ActivityDataBase<T> where T: EntryBase
    {
        // このクラスでは、変更の都合上 ActivityDataBase をディクショナリー型にした
        private Dictionary<int, T> EntryDataBase = new Dictionary<int, T>();

        public ActivityDataBase()
        {
            EntryDataBase = new Dictionary<int, T>();
        }
        /// <summary>
        /// Copies the pairs into a new dictionary; a repeated key makes ToDictionary throw, and an
        /// empty sequence gives an empty database.
        /// </summary>
        public ActivityDataBase(IEnumerable<KeyValuePair<int, T>> enumerable)
        {
            EntryDataBase = enumerable.ToDictionary(x => x.Key, x => x.Value);
        }

        public void Add(int index, T data)
        {
            // Dictionary.Add throws when the index is already taken, so an existing slot is never
            // overwritten.
            EntryDataBase.Add(index, data);
        }

        // 一覧に空いているところがあれば Index を返し
        // 空が無い場合は maxIndex を返す
        public int GetEmptyIndex(int maxIndex)
        {
            // Linear scan for the lowest unused index below maxIndex; e.g. keys {0, 1, 3} with
            // maxIndex 10 return 2, an empty database returns 0, and when every index below
            // maxIndex is used the result is maxIndex itself.
            for (int i = 0; i < maxIndex; i++)
            {
                if (EntryDataBase.ContainsKey(i) == false)
                {
                    return i;
                }
            }
            return maxIndex;
        }

        public T Get(int index)
        {
            // Indexer lookup, so an index with no entry throws KeyNotFoundException; call
            // ContainsKey first when the slot may be empty.
            return EntryDataBase[index];
        }

        public bool ContainsKey(int index)
        {
            return EntryDataBase.ContainsKey(index);
        }

        public IOrderedEnumerable<KeyValuePair<int, T>> OrderByIndex()
        {
            // The serializers and Skip/Take depend on this ascending order to compute the gap
            // between consecutive indices.
            return EntryDataBase.OrderBy((entry) => entry.Key);
        }

        // index未満の要素を削除し、Index を詰めて返す
        public ActivityDataBase<T> Skip(int index)
        {
            // Keeps indices at or above index and shifts them down by index; e.g. keys {1, 3, 5}
            // with Skip(3) become {0, 2}.
            return new ActivityDataBase<T>
                (
                    from entry in OrderByIndex() where entry.Key>=index
                    select new KeyValuePair<int, T>(entry.Key-index, entry.Value)
                );
        }

        // index以降の要素削除して返す
        public ActivityDataBase<T> Take(int index)
        {
            // Keeps indices below index unchanged; e.g. keys {1, 3, 5} with Take(3) leave only
            // {1}.
            return new ActivityDataBase<T>
                (
                from entry in OrderByIndex() where entry.Key<index
                select entry
                );
        }

        public int Count()
        {
            return EntryDataBase.Count();
        }

        private enum Attribute : byte
        {
            /// <summary>
            /// Marks an occupied slot; free slots are written by Utility.NewInvalidBytes as 0xFF,
            /// the same value as Empty.
            /// </summary>
            Exist = 0,
            Empty = 0xff
        }

        // ActivityDataBase の Attribute 上に配置される情報のみのバイト列を生成して返す
        public byte[] GetAttributeByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {

                // EntryCount is the next slot the stream has reached, so Index minus EntryCount is
                // the number of free slots to fill before this entry.
                int EntryCount = 0;
                foreach (KeyValuePair<int, T> entryKV in OrderByIndex())
                {
                    // Entryが配置されたIndex
                    int Index = entryKV.Key;

                    // 上一つの Index と 今の Index との差を求める
                    int Gap = Index - EntryCount;

                    // 開き分だけ、AttributeBuffer に空データを埋める
                    if (Gap > 0)
                    {
                        byte[] buffer = Utility.NewInvalidBytes(Gap);
                        ms.Write(buffer, 0, Gap);
                    }

                    // Attribute を配置する
                    ms.WriteByte((byte)Attribute.Exist);

                    // 次に配置する Entryの Index 更新
                    EntryCount = Index + 1;
                }
                // Length is the highest index plus one, with no fill after the last entry; e.g.
                // keys {0, 3} give 00 FF FF 00, and an empty database gives an empty array.
                return ms.ToArray();
            }
        }

        // 実際のデータを ActivityDataBase の Attribute上に配置されている場所に格納したバイト列を生成して返す
        public byte[] GetAllEntryCombinedByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The gap is sized from the EntrySizeMax of the entry that follows it; e.g.
                // 32-byte entries at keys {0, 2} give 32 entry bytes, 32 bytes of 0xFF, then 32
                // more, 96 in total.
                int EntryCount = 0;
                foreach (var entryKV in OrderByIndex())
                {
                    int Index = entryKV.Key;
                    T entry = entryKV.Value;

                    // 不足分のサイズを求める
                    int Gap = (Index - EntryCount) * (entry.EntrySizeMax);

                    // データ開きを埋める
                    if (Gap > 0)
                    {
                        byte[] buffer = Utility.NewInvalidBytes(Gap);
                        ms.Write(buffer, 0, Gap);
                    }

                    // 本体データを配置する
                    entry.WriteToMemoryStream(ms);

                    // 次に配置する Entryの Index更新
                    EntryCount = Index+1;
                }

                return ms.ToArray();
            }
        }
    }
}
