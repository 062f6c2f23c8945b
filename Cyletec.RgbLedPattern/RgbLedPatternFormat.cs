/*
 * Builds the compact binary form of an RGB LED pattern: a four-byte header followed by three bytes
 * per color note. RgbLedPatternFormat holds the header values and a list of ColorNote objects,
 * each with a duration, a 4-bit-per-channel RgbColor and a Moduration value. The format's
 * WriteToStream writes the header and then has each note write itself. SaveToFile and ToByteArray
 * only choose the target stream, while LoadFromFile hands parsing to RgbLedPatternDocument.
 * DataSize and NoteCount are recomputed from the list on every read rather than stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Cyletec.RgbLedPattern
{
    public class RgbLedPatternFormat
    {
        public enum FormatType : byte
        {
            Version0 = 0,

            Invalid = 255
        }

        public enum ColorType : byte
        {
            Rgb12Bit = 0,

            Invalid = 255
        }

        public enum ModurationType : byte
        {
            None = 0,
            Linear = 1,

            Invalid = 255
        }

        /// <summary>
        /// Each channel keeps only its low 4 bits, so two channels fit in one byte when written.
        /// </summary>
        public class RgbColor
        {
            private byte _Red = 0;
            public byte Red {
                get
                {
                    return _Red;
                }
                set
                {
                    // Masking keeps a value in 0..15; for example, 0x2A is stored as 0x0A.
                    _Red = (byte)(value & 0b0000_1111);
                }
            }

            private byte _Green = 0;
            public byte Green
            {
                get
                {
                    return _Green;
                }
                set
                {
                    _Green = (byte)(value & 0b0000_1111);
                }
            }

            private byte _Blue = 0;
            public byte Blue
            {
                get
                {
                    return _Blue;
                }
                set
                {
                    _Blue = (byte)(value & 0b0000_1111);
                }
            }

            public RgbColor()
            {
                Initilaize();
            }

            public void Initilaize()
            {
                // 0xff is masked to 15, so a new color is full-intensity white.
                Red = 0xff;
                Green = 0xff;
                Blue = 0xff;
            }
        }

        public class ColorNote
        {
            public byte Duration { get; set; }

            public RgbColor Color { get; set; }

            public ModurationType Moduration { get; set; }

            public ColorNote()
            {
                Initilaize();
            }

            public void Initilaize()
            {
                // A new note defaults to duration 255, full white and Moduration Invalid.
                Duration = 255;
                Color = new RgbColor();
                Moduration = ModurationType.Invalid;
            }

            public void WriteToStream(Stream stream)
            {
                stream.WriteByte(Duration);
                // Packs red into the low nibble and green into the high nibble; red 3 and green 10
                // give 0xA3.
                stream.WriteByte((byte)((Color.Red) | (Color.Green << 4)));
                // Only the low 4 bits of Moduration survive the byte cast, so Invalid (255)
                // becomes 0xF0 and Blue fills the low nibble.
                stream.WriteByte((byte)((Color.Blue) | (((byte)Moduration) << 4)));
            }
        }

        public const int HeaderSizeByte = 2;
        public const int DataInfoSizeByte = 2;
        public const int ColorNoteSizeByte = 3;


        /// <summary>
        /// get from format
        /// </summary>
        public FormatType Version { get; set; }

        /// <summary>
        /// always calculate
        /// </summary>
        public byte DataSize { get { return (byte)CalculateDataSize(this); } }

        /// <summary>
        /// always calculate; the count field has 5 bits, so more than 31 notes are refused
        /// </summary>
        public byte NoteCount { get { return ColorNotes.Count <= 0b11111 ? (byte)ColorNotes.Count : throw new Exception(string.Format("colornotes の数 ({0}) が上限の 31 を超えています。", ColorNotes.Count)); } }


        /// <summary>
        /// get from format
        /// </summary>
        public ColorType Color { get; set; }
        
        private byte _Repeat;
        /// <summary>
        /// get from format
        /// </summary>
        public byte Repeat {
            get
            {
                return _Repeat;
            }
            set
            {
                // Keeps 5 bits (0..31), so the default of 255 set in Initialize is stored as 31.
                _Repeat = (byte)(value & 0b000011111);
            }
        }

        /// <summary>
        /// [note count]
        /// </summary>
        public List<ColorNote> ColorNotes { get; set; }

        public RgbLedPatternFormat()
        {
            Initialize();
        }
        public void Initialize()
        {
            Version = FormatType.Invalid;
            Color = ColorType.Invalid;
            Repeat = 255;

            ColorNotes = new List<ColorNote>();
        }

        /// <summary>
        /// Parsing is delegated to RgbLedPatternDocument, and its result is converted into this
        /// type.
        /// </summary>
        public static RgbLedPatternFormat LoadFromFile(string filePath)
        {
            return RgbLedPatternDocument.LoadFromFile(filePath).ToRgbLedPatternFormat();
        }

        public void SaveToFile(string filePath)
        {
            // FileMode.Create replaces any existing file. If serialization throws, whatever bytes
            // were written before the exception remain in the file.
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                WriteToStream(stream);
            }
        }

        /// <summary>
        /// Serializes through the same WriteToStream into memory, so the bytes match what
        /// SaveToFile writes.
        /// </summary>
        public byte[] ToByteArray()
        {
            using (MemoryStream ms= new MemoryStream())
            {
                WriteToStream(ms);
                return ms.ToArray();
            }
        }

        public void WriteToStream(Stream stream)
        {
            // With more than 31 notes, the exception from NoteCount is raised while DataSize is
            // read, after this version byte has already been written.
            stream.WriteByte((byte)Version);
            stream.WriteByte(DataSize);
            // ColorType goes in the top two bits and the 5-bit note count in the low bits;
            // Rgb12Bit with 4 notes gives 0x04.
            stream.WriteByte(
                (byte)(
                    (
                    (((byte)Color)<<6) 
                    |
                    (NoteCount & 0b11111)
                    )
                    )
                );
            stream.WriteByte((byte)(Repeat & 0b011111));

            // NoteCount is the list count, so every note is written, in step with DataSize.
            foreach (var n in ColorNotes.Take(NoteCount))
            {
                n.WriteToStream(stream);
            }
        }

        private int CalculateDataSize()
        {
            return CalculateDataSize(this);
        }

        /// <summary>
        /// The header and data-info bytes plus three bytes per note: 4 notes give 2 + 2 + 12 = 16.
        /// The 31-note limit keeps the maximum at 97, which fits in the byte that DataSize returns.
        /// </summary>
        private static int CalculateDataSize(RgbLedPatternFormat format)
        {
            return (
                0
                + HeaderSizeByte
                + DataInfoSizeByte
                )
                + (ColorNoteSizeByte * format.NoteCount
                );
        }
    }
}
