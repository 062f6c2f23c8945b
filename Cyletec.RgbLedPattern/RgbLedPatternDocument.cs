/*
 * Turns a YAML LED pattern (header, data info and a list of color notes) into an
 * RgbLedPatternFormat. Conversion copies the header's format version and the color type by casting
 * bytes to enums, copies the repeat count, then converts each note in list order. Each note's
 * "rgb" text is parsed as three hex digits, one 4-bit value per channel.
 */
using System;
using System.Collections.Generic;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using System.Globalization;

namespace Cyletec.RgbLedPattern
{
    public class RgbLedPatternDocument : YamlSerializableDocument<RgbLedPatternDocument>
    {
        [YamlMember(Alias = "header")]
        public RgbLedPatternHeader Header { get; set; }

        [YamlMember(Alias = "datainfo")]
        public DataInfomation DataInfo { get; set; }

        [YamlMember(Alias = "colornotes")]
        public List<ColorNote> ColorNoteList { get; set; }

        public RgbLedPatternFormat ToRgbLedPatternFormat()
        {
            return ToRgbLedPatternFormat(this);
        }

        public static RgbLedPatternFormat ToRgbLedPatternFormat(RgbLedPatternDocument document)
        {
            var format = new RgbLedPatternFormat();
            // A byte cast to an enum is not range-checked, so an undefined value passes through
            // unchanged; a missing header or data info throws NullReferenceException.
            format.Version = (RgbLedPatternFormat.FormatType)document.Header.FormatVersion;

            format.Color = (RgbLedPatternFormat.ColorType)document.DataInfo.ColorType;
            format.Repeat = document.DataInfo.Repeat;
            // Notes keep their YAML order; a missing colornotes list throws here.
            foreach (var note in document.ColorNoteList)
            {
                format.ColorNotes.Add(note.ToColorNoteFormat());
            }
            return format;
        }

        public class RgbLedPatternHeader
        {
            [YamlMember(Alias = "formatversion")]
            public byte FormatVersion { get; set; }
        }

        public class DataInfomation
        {
            [YamlMember(Alias = "colortype")]
            public byte ColorType { get; set; }
            [YamlMember(Alias = "repeat")]
            public byte Repeat { get; set; }
        }

        public class ColorNote
        {
            [YamlMember(Alias = "duration")]
            public byte Duration { get; set; }
            [YamlMember(Alias = "modulation")]
            public byte Modulation { get; set; }
            [YamlMember(Alias = "rgb")]
            public string RgbString { get; set; }

            public RgbLedPatternFormat.ColorNote ToColorNoteFormat()
            {
                return ToColorNoteFormat(this);
            }

            public static RgbLedPatternFormat.ColorNote ToColorNoteFormat(ColorNote noteDocument)
            {
                return new RgbLedPatternFormat.ColorNote()
                {
                    Duration = noteDocument.Duration,
                    Moduration = (RgbLedPatternFormat.ModurationType)noteDocument.Modulation,
                    Color = RgbStringToRgbColor(noteDocument.RgbString),
                };
            }

            public static RgbLedPatternFormat.RgbColor RgbStringToRgbColor(string rgbString)
            {
                // A null string throws NullReferenceException on Length before this check.
                if(rgbString.Length != 3)
                {
                    throw new Exception(string.Format("'rgb: {0}' は認識できないフォーマットです。rgb は3桁の16進数でなければいけません。", rgbString));
                }

                var rgbValue = 0U;
                // HexNumber also accepts leading or trailing whitespace and rejects a "0x" prefix,
                // so " 8F" passes the length check and parses as 0x08F.
                if(!uint.TryParse(rgbString, NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.CurrentInfo, out rgbValue))
                {
                    throw new Exception(string.Format("'rgb: {0}' は認識できないフォーマットです。rgb は3桁の16進数でなければいけません。", rgbString));
                }
                // Each digit becomes one channel with no scaling, so each channel stays in 0 to
                // 15. For example, "F80" gives 0xF80, which yields Red 15, Green 8 and Blue 0.
                return new RgbLedPatternFormat.RgbColor()
                {
                    Red     = (byte)((rgbValue & 0xF00) >> 8),
                    Green   = (byte)((rgbValue & 0x0F0) >> 4),
                    Blue    = (byte)((rgbValue & 0x00F) >> 0),
                };
            }
        }
    }
}
