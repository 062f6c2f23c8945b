/*
 * Base for every serialized entry: holds the maximum and actual sizes and turns the derived
 * class's EntrySet, supplied through GetEntryData, into bytes with Marshal, so ActivityDataBase
 * can write each entry into a slot of EntrySizeMax bytes.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Cyletec.ActivityDataBase
{
    // ActivityDataBase / RgbLedDataBase に格納する一エントリ分の Entry データを扱うクラスのもとになるクラスです
    public class EntryBase
    {
        // Entry の所有者ID
        public enum OwnerId : byte
        {
            Application = 0,
            System = 1
        };

        // ActivityDataBase と RgbLedDataBase が共用する Entry の固有定義であるヘッダです
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Header
        {
            /// <summary>
            /// Packed with no padding: 4 + 4 + 1 = 9 bytes.
            /// </summary>
            public uint Tag;
            public uint Crc32;
            public OwnerId OwnerId;
        }

        public int EntrySizeMax { get; protected set; }
        public int EntrySize {get;set; }

        public EntryBase()
        { 
            EntrySizeMax = 0;
        }

        // 派生クラスでそれぞれ定義する Entry の EntrySet の Getter です
        protected virtual object GetEntryData()
        {
            // Derived types override this; Marshal.SizeOf rejects the null returned here.
            return null;
        }

        // sizeWithPadding のサイズのバイト列にして返す
        public virtual byte[] ToByteArray(int sizeWithPadding)
        {
            // Bytes past the struct stay 0x00, not 0xFF; RgbLedEntry and WaveEntryBase override
            // this to pad with 0xFF instead.
            return Utility.StructureToByteArray(this.GetEntryData(), sizeWithPadding);
        }

        public virtual byte[] ToByteArray()
        {
            return Utility.StructureToByteArray(this.GetEntryData());
        }

        public virtual void WriteToMemoryStream(MemoryStream ms)
        {
            // Writes EntrySizeMax bytes, the slot width that
            // ActivityDataBase.GetAllEntryCombinedByteArray uses to size gaps.
            byte[] buffer = this.ToByteArray(EntrySizeMax);
            ms.Write(buffer, 0, buffer.Length);
        }
    }
}
