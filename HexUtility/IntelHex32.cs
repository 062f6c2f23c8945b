/*
 * Builds Intel HEX output from address-tagged byte arrays and parses Intel HEX text back into
 * record objects. Entries added through AddBinaryEntry are kept in a list. SaveToFile sorts them
 * by address and turns each into extended linear address and data records, threading the current
 * upper 16 address bits from one entry to the next, then appends an end-of-file record.
 * SaveToBinaryFile instead flattens the entries into one contiguous image. HexParser reads a file
 * line by line, checks byte count and checksum, and maps each line to one of the nested record
 * classes, which share the formatting and checksum logic of IntelHexRecord.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace HexUtility
{
	/// <summary>
	/// Intel HEX 32Bit準拠ファイルを編集するクラス
	/// </summary>
	public class IntelHex32
	{
		/// <summary>
		/// 管理しているデータのリスト
		/// </summary>
		private List<BinaryEntry> BinaryEntryList;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public IntelHex32()
		{
			// Entries stay in insertion order here; only the hex export sorts them by address.
			BinaryEntryList = new List<BinaryEntry>();
		}

		/// <summary>
		/// 内部データに記録データ列を登録する
		/// </summary>
		/// <param name="entryAddress">記録する開始アドレス</param>
		/// <param name="entryData">記録データ</param>
		public void AddBinaryEntry(uint entryAddress, byte[] entryData)
		{
			// Empty arrays are dropped, so every stored entry has at least one byte and
			// ToHexRecordList always produces at least one data record.
			if (entryData.Length == 0)
			{
				return;
			}

			BinaryEntryList.Add(new BinaryEntry(entryAddress, entryData));
		}

		/// <summary>
		/// 指定ファイルにデータを保存する
		/// </summary>
		/// <param name="saveFilePath">保存ファイルパス</param>
		/// <param name="dataRecordMaxLength">データレコード最大長</param>
		public void SaveToFile(string saveFilePath, byte dataRecordMaxLength)
		{
			// dataRecordMaxLength must be at least 1; each data record advances the write position
			// by at most this many bytes.
			var intelHexRecordList = BinaryEntryListToIntelHexRecordList(BinaryEntryList, dataRecordMaxLength);

			// FileMode.Create replaces any existing file, so a save always writes the full record
			// set.
			using (var fs = new FileStream(saveFilePath, FileMode.Create))
			{
				using (var sw = new StreamWriter(fs))
				{
					foreach(var record in intelHexRecordList)
					{
						sw.WriteLine(record.ToString());
					}
				}
			}

		}

		/// <summary>
		/// 指定ファイルにデータをバイナリで保存する
		/// </summary>
		/// <param name="saveFilePath">保存ファイルパス</param>
		public void SaveToBinaryFile(string saveFilePath)
		{
			// The image runs from the lowest address to the end of the highest entry, and the
			// gaps between entries stay 0xFF.
			uint startAddress = BinaryEntryList.Select(entry => entry.Address).DefaultIfEmpty().Min();
			uint endAddress = BinaryEntryList.Select(entry => entry.Address + (uint)entry.ByteData.Length).DefaultIfEmpty().Max();
			// With no entries, both bounds fall back to 0 and an empty file is written. Example:
			// entries at 0x1000 (4 bytes) and 0x1010 (2 bytes) give start 0x1000, end 0x1012 and
			// an 18-byte image.
			byte[] image = Enumerable.Repeat((byte)0xFF, (int)(endAddress - startAddress)).ToArray();
			foreach (var entry in BinaryEntryList)
			{
				// Entries are copied in list order, so where two entries overlap, the one added
				// later overwrites the earlier bytes.
				entry.ByteData.CopyTo(image, entry.Address - startAddress);
			}
			File.WriteAllBytes(saveFilePath, image);
		}

		/// <summary>
		/// バイナリ記録列をレコードクラスのリストへ変換する
		/// </summary>
		/// <param name="binaryEntryList">バイナリ記録列リスト</param>
		/// <returns>レコードリスト</returns>
		static private List<IntelHexRecord> BinaryEntryListToIntelHexRecordList(List<BinaryEntry> binaryEntryList, byte dataRecordMaxLength)
		{
			List<IntelHexRecord> list = new List<IntelHexRecord>();
			// Starts at upper address 0, so data below 0x10000 gets no extended linear address
			// record before it.
			ushort endUpperAddress = 0;

			// Sorting by address keeps upper-address changes ascending, so each change is
			// announced once rather than toggled back and forth.
			foreach (var record in binaryEntryList.OrderBy(entry => entry.Address))
			{
				// endUpperAddress is both read as input and written as output. Each entry starts
				// from the upper address left by the previous entry, so an entry in the same 64
				// KiB segment does not repeat the address record.
				list.AddRange(record.ToHexRecordList(out endUpperAddress, endUpperAddress, dataRecordMaxLength));
			}

			// The end-of-file record is always appended last, even when there are no entries.
			list.Add(new EndOfRecordRecord());

			return list;
		}

		// *********************************************
		/// <summary>
		/// バイナリーデータのデータクラス
		/// </summary>
		private class BinaryEntry
		{
			/// <summary>
			/// 生成するバイナリ列
			/// </summary>
			public byte[] ByteData { get; private set; }

			/// <summary>
			/// 生成開始アドレス
			/// </summary>
			public uint Address { get; private set; }

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="Address">生成開始アドレス</param>
			/// <param name="ByteData">バイナリデータ</param>
			public BinaryEntry(uint Address, byte[] ByteData)
			{
				this.ByteData = ByteData;
				this.Address = Address;
			}

			/// <summary>
			/// intelHexRecordのリストに変換する
			/// </summary>
			/// <param name="endUpperAddress">変換する最終アップデート時のアドレス</param>
			/// <param name="dataRecordMaxLength">レコードの最大長</param>
			public List<IntelHexRecord> ToHexRecordList(out ushort endUpperAddress, ushort initialUpperAddress, byte dataRecordMaxLength)
			{
				List<IntelHexRecord> ret = new List<IntelHexRecord>();

				uint dataStartAddress = Address;
				// Seeds the comparison with the upper bits inherited from the previous entry; the
				// lower 16 bits are irrelevant because only GetUpperAddress of this value is used.
				uint lastAddress = ((uint)initialUpperAddress) << 16;
				int index = 0;
				uint address = 0;

				while (index < ByteData.Length)
				{
					address = (uint)(dataStartAddress + index);

					ushort upperAddress = GetUpperAddress(address);
					ushort lastUpperAddress = GetUpperAddress(lastAddress);
					// Example: an entry at 0x0001FFF0 with 32 bytes, maximum length 16 and initial
					// upper 0 emits an address record (0x0001), 16 bytes at offset 0xFFF0, another
					// address record (0x0002), and 16 bytes at offset 0x0000. It returns upper
					// address 2.
					if (upperAddress != lastUpperAddress)
					{
						ret.Add(new ExtendedLinearAddressRecord(upperAddress));
					}

					// The length is capped first by the remaining bytes and the caller's maximum,
					// then below by the distance to the next 4096 boundary. Because 4096 divides
					// 65536, no data record crosses a 64 KiB boundary, so the 16-bit offset never
					// wraps inside a record.
					int recordLength = Math.Min(ByteData.Length - index, dataRecordMaxLength);

					// データレコードの長さをユーザー設定に加えて、アライン条件で調整する
					recordLength = Math.Min(recordLength, GetAlignOffsetDistance(4096, address));

					ushort recordOffsetAddress = GetLowerAddress(address);
					byte[] recordData = ByteData.Skip(index).Take(recordLength).ToArray();

					ret.Add(new DataRecord(recordOffsetAddress, recordData));

					// Only the start of the latest record is remembered, which suffices because a
					// record never spans two upper segments.
					lastAddress = address;
					index += recordLength;
				}

				// Taken from the start address of the last data record, which lies in the same
				// segment as its last byte.
				endUpperAddress = (ushort)(address >> 16);

				return ret;
			}

			private static ushort GetUpperAddress(uint address)
			{
				return (ushort)(address >> 16);
			}

			private static ushort GetLowerAddress(uint address)
			{
				return (ushort)(address & 0xffff);
			}

			private static uint AlignOffset(uint align, uint offset)
			{
				// Rounds offset up to a multiple of align; this requires align to be a power of
				// two. Example: align 4096 and offset 0x0FF8 give 0x1000.
				return (offset + (align - 1)) & ~(align - 1);
			}

			private static int GetAlignOffsetDistance(uint align, uint address)
			{
				// Example: address 0x0FF8 gives a distance of 8, so the record stops exactly at
				// 0x1000.
				int ret = (int)(AlignOffset(align, address) - address);
				if (ret != 0)
				{
					return ret;
				}

				// An address already on a boundary gets a full 4096 bytes instead of 0; a 0 would
				// stall the loop.
				return (int)align;
			}
		}
		// *********************************************

		/// <summary>
		/// Hexファイル解析クラス
		/// </summary>
		public class HexParser
		{
			/// <summary>
			/// HEXファイルを解析してレコードクラスに変換する
			/// </summary>
			/// <param name="filePath">HEXファイルパス</param>
			/// <returns>レコードクラス</returns>
			static public IEnumerable<IntelHexRecord> HexFileToRecords(string filePath)
			{
				// The iterator is lazy, so the file stays open until enumeration completes or the
				// enumerator is disposed.
				using (StreamReader sr = new StreamReader(filePath))
				{
					while (!sr.EndOfStream)
					{
						string line = sr.ReadLine();
						// Lines that do not match the record pattern, such as blank lines, yield
						// null rather than throwing, so callers must expect null elements.
						yield return StringToRecords(line);
					}
				}
			}

			/// <summary>
			/// HEXデータの文字列をレコードクラスに変換する
			/// </summary>
			/// <param name="stringRecord">文字列レコード</param>
			/// <returns>レコードクラス</returns>
			static private IntelHexRecord StringToRecords(string stringRecord)
			{
				// The lazy Data group together with the fixed two-character CheckSum group before
				// $ makes the final two hex characters the checksum and everything between the
				// type and the checksum the data.
				string pattern = @"^:(?<ByteCount>[0-9|A-F|a-f]{2})(?<Address>[0-9|A-F|a-f]{4})(?<RecordType>[0-9|A-F|a-f]{2})(?<Data>[0-9|A-F|a-f]*?)(?<CheckSum>[0-9|A-F|a-f]{2})$";
				Regex reg = new Regex(pattern);
				Match match = reg.Match(stringRecord);

				if (!match.Success)
				{
					return null;
				}

				string byteCountStr = match.Groups["ByteCount"].Value;
				string addressStr = match.Groups["Address"].Value;
				string recordTypeStr = match.Groups["RecordType"].Value;
				string dataStr = match.Groups["Data"].Value;
				string checkSumStr = match.Groups["CheckSum"].Value;

				byte byteCount = byte.Parse(byteCountStr, System.Globalization.NumberStyles.HexNumber);
				ushort address = ushort.Parse(addressStr, System.Globalization.NumberStyles.HexNumber);
				IntelHexRecord.RecordType recordType = (IntelHexRecord.RecordType)byte.Parse(recordTypeStr, System.Globalization.NumberStyles.HexNumber);
				// Reads the data string two characters at a time, so each byte is two hex digits.
				byte[] dataBytes = StringToBytes(dataStr).ToArray();
				byte checkSum = byte.Parse(checkSumStr, System.Globalization.NumberStyles.HexNumber);

				// 不正なデータがあるか検証する
				if (byteCount != dataBytes.Count())
				{
					throw new Exception(string.Format("バイトカウントとデータ長に不一致があります。 (バイトカウント:{0}, データ長:{1}", byteCount, dataBytes.Count()));
				}

				// The checksum is not taken from the line. It is recomputed from the parsed fields
				// through the record's CheckSum property and then compared with the value in the
				// file.
				IntelHexRecord record = GetNewRecord(recordType, address, dataBytes);

				// チェックサムの整合性を検証する
				if (record.CheckSum != checkSum)
				{
					throw new Exception(string.Format("チェックサムに不一致があります。 (計算値:{0}, 実際の値:{1}", record.CheckSum, checkSum));
				}

				return record;
			}

			/// <summary>
			/// 16進数文字列をバイト列に変換する
			/// </summary>
			/// <param name="str">16進数文字列</param>
			/// <returns>変換後のバイト列</returns>
			static private IEnumerable<byte> StringToBytes(string str)
			{
				// Consumes two characters per step until the string is empty; an empty Data group
				// yields no bytes.
				while (!string.IsNullOrEmpty(str))
				{
					string twoString = str.Substring(0, 2);
					yield return byte.Parse(twoString, System.Globalization.NumberStyles.HexNumber);
					str = str.Substring(2);
				}
			}

			/// <summary>
			/// IntelHexレコードクラスを構築する
			/// </summary>
			/// <param name="Type">レコード種別</param>
			/// <param name="OffsetAddress">オフセットアドレス</param>
			/// <param name="DataBytes">データバイト列</param>
			/// <returns>IntelHexレコードオブジェクト</returns>
			static private IntelHexRecord GetNewRecord(IntelHexRecord.RecordType Type, ushort OffsetAddress, byte[] DataBytes)
			{
				// Only record types 00, 01, 04 and 05 are mapped; any other type, such as 02 or
				// 03, ends up in the default branch and throws.
				switch (Type)
				{
					case IntelHexRecord.RecordType.Data:
						return new DataRecord(OffsetAddress, DataBytes);

					case IntelHexRecord.RecordType.EndOfRecord:
						// The parsed address and data are discarded, so the record always has
						// offset 0 and no data.
						return new EndOfRecordRecord();

					case IntelHexRecord.RecordType.ExtendedLinearAddress:
						return new ExtendedLinearAddressRecord(DataBytes);

					case IntelHexRecord.RecordType.StartLinearAddress:
						return new StartLinearAddressRecord(DataBytes);

					default:
						throw new Exception(string.Format("対応していないレコード種別です。 (レコード種別:{0:X2})", (byte)Type));
				}
			}
		}

		// *********************************************
		/// <summary>
		/// データレコードクラス
		/// </summary>
		public class DataRecord : IntelHexRecord
		{
			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="OffsetAddress">オフセットアドレス</param>
			/// <param name="DataBytes">データバイト列</param>
			public DataRecord(ushort OffsetAddress, byte[] DataBytes) :
				base()
			{
				Initialize(RecordType.Data, OffsetAddress, DataBytes);
			}

			/// <summary>
			/// 固有のパラメータ列を文字列として返す
			/// </summary>
			/// <returns>文字列</returns>
			public override string ToParameterString()
			{
				// This is the exclusive end address, and the ushort cast wraps it at 64 KiB.
				// Example: offset 0x0100 with 16 bytes shows 0x0100 - 0x0110.
				ushort lastAddress = (ushort)(OffsetAddress + this.DataLength);

				return string.Format("Type:{0}, Address:0x{1:X4} - 0x{2:X4} ({3} Byte)", this.Type, this.OffsetAddress, lastAddress, this.DataLength);
			}

		}
		// *********************************************

		// *********************************************
		/// <summary>
		/// エンドオブレコードクラス
		/// </summary>
		public class EndOfRecordRecord : IntelHexRecord
		{
			/// <summary>
			/// コンストラクタ
			/// </summary>
			public EndOfRecordRecord() :
				base()
			{
				Initialize(RecordType.EndOfRecord, 0, new byte[0]);
			}

			/// <summary>
			/// 固有のパラメータ列を文字列として返す
			/// </summary>
			/// <returns>文字列</returns>
			public override string ToParameterString()
			{
				return string.Format("Type:{0}", this.Type);
			}
		}
		// *********************************************

		// *********************************************
		/// <summary>
		/// 拡張リニアアドレスレコードクラス
		/// </summary>
		public class ExtendedLinearAddressRecord : IntelHexRecord
		{
			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="upperAddress">上位アドレス ex)0x10_****** なら 0x10</param>
			public ExtendedLinearAddressRecord(ushort upperAddress) :
				base()
			{
				// BitConverter gives the host byte order; on a little-endian host, reversing
				// produces the big-endian order used in the file. Example: 0x0010 becomes the
				// bytes 00 10.
				Initialize(RecordType.ExtendedLinearAddress, 0, BitConverter.GetBytes(upperAddress).Reverse().ToArray());
			}

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="dataBytes">データバイト列</param>
			public ExtendedLinearAddressRecord(byte[] dataBytes) :
				base()
			{
				Initialize(RecordType.ExtendedLinearAddress, 0, dataBytes);
			}

			/// <summary>
			/// 拡張アドレス
			/// </summary>
			public ushort ExtendedAddress
			{
				get
				{
					// Reverses the big-endian data bytes back into host order before decoding,
					// mirroring the ushort constructor.
					return BitConverter.ToUInt16(DataBytes.Reverse() .ToArray(), 0);
				}
			}

			/// <summary>
			/// 固有のパラメータ列を文字列として返す
			/// </summary>
			/// <returns>文字列</returns>
			public override string ToParameterString()
			{
				// Shifting by 16 shows the base address of the segment. Example: upper address
				// 0x0010 displays as 0x00100000.
				return string.Format("Type:{0}, New Address:0x{1:X8}", this.Type, this.ExtendedAddress << 16);
			}
		}
		// *********************************************

		// *********************************************
		/// <summary>
		/// 確立リニアスタートアドレスレコードクラス
		/// </summary>
		public class StartLinearAddressRecord : IntelHexRecord
		{
			/// <summary>
			/// コンストラクタ
			/// </summary>
			public StartLinearAddressRecord() :
				base()
			{
				Initialize(RecordType.StartLinearAddress, 0, new byte[0]);
			}

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="dataBytes">データバイト列</param>
			public StartLinearAddressRecord(byte[] dataBytes) :
				base()
			{
				Initialize(RecordType.StartLinearAddress, 0, dataBytes);
			}
		}
		// *********************************************

		// *********************************************
		/// <summary>
		/// IntelHexのレコードの基本クラス
		/// </summary>
		public class IntelHexRecord
		{

			// *********************************************
			/// <summary>
			/// デコード用定数
			/// </summary>
			public const string RecordMark = ":";
			/// <summary>
			/// データ長
			/// </summary>
			public byte DataLength
			{
				get
				{
					// The cast keeps only the low 8 bits, matching the single byte-count field of
					// a record.
					return (byte)DataBytes.Length;
				}
			}
			/// <summary>
			/// レコードタイプリスト
			/// </summary>
			public enum RecordType : byte
			{
				Data = 0x00,
				EndOfRecord = 0x01,
				ExtendedLinearAddress = 0x04,
				StartLinearAddress = 0x05
			}
			/// <summary>
			/// INTLHEXデータ種別
			/// </summary>
	        public RecordType Type { get; private set; }
			/// <summary>
			/// 格納アドレスofset
			/// </summary>
			public ushort OffsetAddress { get; private set; }
			/// <summary>
			/// データ列
			/// </summary>
			public byte[] DataBytes { get; private set; }
			/// <summary>
			/// 設定値から計算で求めるチェックサム値
			/// </summary>
			public byte CheckSum
			{
				get
				{
					return CalculateCheckSum();
				}
			}
			// *********************************************

	        public IntelHexRecord() {}

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="Type">データ種別</param>
			/// <param name="OffsetAddress">オフセット</param>
			/// <param name="DataBytes">データ列</param>
			public IntelHexRecord(RecordType Type, ushort OffsetAddress, byte[] DataBytes)
			{
				Initialize(Type, OffsetAddress, DataBytes);
			}

			/// <summary>
			/// 初期化関数
			/// </summary>
			/// <param name="Type">データ種別</param>
			/// <param name="OffsetAddress">オフセット</param>
			/// <param name="DataBytes">データ列</param>
			protected void Initialize(RecordType Type, ushort OffsetAddress, byte[] DataBytes)
			{
				this.Type = Type;
				this.OffsetAddress = OffsetAddress;
				this.DataBytes = DataBytes;
			}

			/// <summary>
			/// チェックサムを計算する関数
			/// </summary>
			/// <returns>計算で求めたチェックサム値</returns>
			private byte CalculateCheckSum()
			{
				// Sums the length, the type, the data bytes and both address bytes modulo 256.
				// Length and type are widened to two bytes, but the added high byte is zero, so it
				// does not change the sum.
				byte sum = 0;

				// 計算式はダサく見えるが分かりやすさのためにこのままで・・・
				sum += CalculateByteArraySum(BitConverter.GetBytes((short)DataLength));
				sum += CalculateByteArraySum(BitConverter.GetBytes((short)Type));
				sum += CalculateByteArraySum(DataBytes);
				sum += CalculateByteArraySum(BitConverter.GetBytes(OffsetAddress));

				// Subtracting 1 and then complementing equals the two's complement of the sum.
				// Example: for the end-of-file record the sum is 1, 1 - 1 = 0, and ~0 = 0xFF.
				sum -= 0x01;

				return (byte)~sum;
			}

			/// <summary>
			/// バイト列の和を計算する
			/// </summary>
			/// <param name="bytes">計算対象バイト列</param>
			/// <returns>バイト列の和</returns>
			private byte CalculateByteArraySum(byte[] bytes)
			{
				byte sum = 0x00;
				int index = 0;

				while (index < bytes.Length)
				{
					sum += bytes[index];
					index += 1;
				}

				return sum;
			}

			/// <summary>
			/// 文字列変換
			/// </summary>
			/// <returns>格納された情報の文字列</returns>
			public override string ToString()
			{
				string dataStr = BitConverter.ToString(DataBytes).Replace("-", string.Empty);

				byte type = (byte)Type;

				// Produces the text line: mark, two-digit length, four-digit offset, two-digit
				// type, the data in uppercase hex, then the checksum. For example, an end-of-file
				// record prints as :00000001FF.
				return string.Format("{0}{1:X2}{2:X4}{3:X2}{4}{5:X2}", RecordMark, DataLength, OffsetAddress, type, dataStr, CheckSum);
			}

			/// <summary>
			/// レコード固有のパラメータの文字列
			/// </summary>
			/// <returns>パラメータ文字列</returns>
			public virtual string ToParameterString()
			{
				return string.Format("Address:0x{0:X4}, Length:0x{1:X2}, Check:0x{2:X2}, Type:{3}", OffsetAddress, DataLength, CheckSum, Type);
			}
		}
		// *********************************************

	}
}
