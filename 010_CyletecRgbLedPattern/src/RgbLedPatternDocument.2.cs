using System;
using System.Collections.Generic;
using YamlDotNet.Serialization.NamingConventions;

namespace Cyletec.RgbLedPattern
{
    /// <summary>
    /// YAML-side model of a pattern; ToRgbLedPatternFormat turns it into the binary-layout model.
    /// </summary>
    public class RgbLedPatternDocument : YamlDotNet.Serialization.YamlSerializableDocument<RgbLedPatternDocument>
    {
        public formatType Version { get; set; } = formatType.Invalid;
        public colorType Color { get; set; } = colorType.Invalid;
        public byte Repeat { get; set; } = 1;
        public RgbLedPatternFormat.RgbColor DefaultRgbColor { get; set; } = new RgbLedPatternFormat.RgbColor();
        public RgbLedPatternFormat.ModurationType DefaultModuration { get; set; } = RgbLedPatternFormat.ModurationType.Invalid;
        public List<ColorNote> ColorNotes { get; set; } = new List<ColorNote>();

        public enum formatType
        {
            Version0 = 0,

            Invalid = 255
        }

        public enum colorType
        {
            Rgb12Bit = 0,

            Invalid = 255
        }

        public class ColorNote
        {
            public byte Duration { get; set; } = 0;
            public RgbLedPatternFormat.RgbColor Color { get; set; }
            public RgbLedPatternFormat.ModurationType Moduration { get; set; }
        }


        public RgbLedPatternFormat ToRgbLedPatternFormat()
        {
            var ret = new RgbLedPatternFormat();

            // These casts rely on both enum pairs sharing numeric values (0 and 255).
            ret.Version = (RgbLedPatternFormat.FormatType)Version;
            ret.Color = (RgbLedPatternFormat.ColorType)Color;
            ret.Repeat = Repeat;

            foreach (var col in ColorNotes)
            {
                // Fills gaps in place on this document's own notes; every note without a colour
                // shares the one DefaultRgbColor instance.
                if (col.Color == null)
                {
                   col.Color = DefaultRgbColor;
                }
                // None is 0, so a note that explicitly asks for None also receives
                // DefaultModuration.
                if (col.Moduration == 0)
                {
                    col.Moduration = DefaultModuration;
                }

                ret.ColorNotes.Add(new RgbLedPatternFormat.ColorNote
                {
                    Duration = col.Duration,
                    Color = col.Color,
                    Moduration = col.Moduration
                });

            }

            return ret;
        }
    }


}
