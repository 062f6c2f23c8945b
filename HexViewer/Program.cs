/*
 * Parses the Intel HEX file named by the first argument and prints, for each data record, its
 * absolute byte range and the span of 4 KiB sectors it touches. Extended linear address records
 * supply the upper address bits for the data records that follow them.
 */
using static HexUtility.IntelHex32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HexViewer
{
    class Program
    {
        static void Main(string[] args)
        {
            // Any failure, including a missing first argument, is caught below and printed instead
            // of ending the program with an exception.
            try
            {
                var records = HexParser.HexFileToRecords(args[0]);

                PrintRecord(records.ToList());
            }
            catch(Exception e)
            {
                Console.WriteLine(e);
            }
        }
        static void PrintRecord(IEnumerable<IntelHexRecord> records)
        {
            // Holds the upper 16 address bits. It stays zero until an extended linear address
            // record sets it, then carries over to every later data record.
            ushort highAddress = 0;

            foreach(var record in records)
            {
                switch (record.Type)
                {
                    case IntelHexRecord.RecordType.Data:
                        {
                            // Addition binds tighter than &, so the whole sum is masked to 24
                            // bits. For example, high 0x0001 with offset 0x2000 gives 0x00012000.
                            int address = (highAddress << 16) + record.OffsetAddress & 0x00FFFFFF;
                            int endAddress = address + record.DataLength;

                            int startSector = address / 0x1000;
                            // The end address is one past the last byte, so the sector of the
                            // last byte is taken: a record at 0x0FF0 of 16 bytes reports sector 0.
                            int endSector = (endAddress - 1) / 0x1000;

                            Console.WriteLine($"Address: 0x{address:X8} - 0x{endAddress:X8}, " +
                                $"0x{startSector:X4} - 0x{endSector:X4} " +
                                $"({record.DataLength} Byte)");
                        }
                        break;
                    case IntelHexRecord.RecordType.EndOfRecord:
                        Console.WriteLine("End of Record");
                        break;
                    case IntelHexRecord.RecordType.ExtendedLinearAddress:
                        {
                            var extRecord = (ExtendedLinearAddressRecord)record;
                            highAddress = extRecord.ExtendedAddress;
                        }
                        break;
                    case IntelHexRecord.RecordType.StartLinearAddress:
                        break;
                }
            }
        }
    }
}
