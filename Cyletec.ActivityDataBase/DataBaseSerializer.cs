/*
 * Builds one Intel HEX image from the builder's five databases. Activity and RGB LED data are
 * written packed: an attribute block at one address, then all entries back to back. The three wave
 * databases are written sparse, with each entry in a fixed-size slot. In both layouts, entries
 * past a region's capacity recurse into its run-time region, if it has one.
 */
using System;
using System.Linq;

using HexUtility;

namespace Cyletec.ActivityDataBase {
	public class DataBaseSerializer {
		
		public static IntelHex32 ConvertToIntelHex32(DataBaseBuilder dataBaseBuilder) {
			IntelHex32 hex = new IntelHex32();
			ConvertDataBaseToCombinedIntelHex32(hex, dataBaseBuilder.ActivityDataBase, DataBaseParameter.ActivityDataBase);
			ConvertDataBaseToCombinedIntelHex32(hex, dataBaseBuilder.RgbLedDataBase, DataBaseParameter.RgbLedEntryDataBase);
			ConvertDataBaseToSparseIntelHex32(hex, dataBaseBuilder.WaveSmallDataBase, DataBaseParameter.WaveSmallEntryDataBase);
			ConvertDataBaseToSparseIntelHex32(hex, dataBaseBuilder.WaveMediumDataBase, DataBaseParameter.WaveMediumEntryDataBase);
			ConvertDataBaseToSparseIntelHex32(hex, dataBaseBuilder.WaveLargeDataBase, DataBaseParameter.WaveLargeEntryDataBase);
			return hex;
		}
		
		private static void ConvertDataBaseToCombinedIntelHex32(IntelHex32 hex, ActivityDataBase<EntryBase> dataBase, DataBaseParameter parameter) {
			// Only the first MaxEntryNumber entries fit this region; if no run-time region is set,
			// the rest are never written.
			var fixedPartial = dataBase.Take((int)parameter.MaxEntryNumber);
			hex.AddBinaryEntry(parameter.AttributeStartAddress, fixedPartial.GetAttributeByteArray());
			hex.AddBinaryEntry(parameter.EntryStartAddress, fixedPartial.GetAllEntryCombinedByteArray());

			if (parameter.RunTimeParameter != null) {
				var runTimePartial = dataBase.Skip((int)parameter.MaxEntryNumber);
				// Stops the recursion when nothing spilled over, so no empty attribute block is
				// added for the run-time region.
				if (runTimePartial.Count() == 0) {
					return;
				}
				ConvertDataBaseToCombinedIntelHex32(hex, runTimePartial, parameter.RunTimeParameter);
			}
		}

		private static void ConvertDataBaseToSparseIntelHex32(IntelHex32 hex, ActivityDataBase<EntryBase> dataBase, DataBaseParameter parameter) {
			{
				var fixedPartial = dataBase.Take((int)parameter.MaxEntryNumber);
				hex.AddBinaryEntry(parameter.AttributeStartAddress, fixedPartial.GetAttributeByteArray());
				foreach (var pair in fixedPartial.OrderByIndex()) {
					// Slot address is the start plus the key times the maximum entry size, e.g.
					// start 0x1000, size 32, key 3 gives 0x1060.
					var entryStart = (uint)(parameter.EntryStartAddress + (pair.Value.EntrySizeMax * pair.Key));
					hex.AddBinaryEntry(entryStart, pair.Value.ToByteArray());
				}
			}

			if (parameter.RunTimeParameter != null) {
				var runTimePartial = dataBase.Skip((int)parameter.MaxEntryNumber);
				if (runTimePartial.Count() == 0) {
					return;
				}
				ConvertDataBaseToSparseIntelHex32(hex, runTimePartial, parameter.RunTimeParameter);
			}
		}
	}
}
