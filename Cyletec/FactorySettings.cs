using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using YamlDotNet.Serialization;

namespace Cyletec
{
    /// <summary>
    /// Factory-setting record that YAML documents load into and that flattens to a fixed byte
    /// image. A freshly built instance has every field at its unset marker (-1, 0xFF..., Invalid,
    /// empty path), so ToBinary on it yields 680 bytes that are all 0xFF.
    /// </summary>
    public class FactorySettings : YamlSerializableDocument<FactorySettings>
    {
        /// <summary>
        /// Backed by byte, so the cast in ToBinary writes exactly one byte; Invalid (0xFF) is the
        /// constructor default.
        /// </summary>
        public enum ProductTypeMain : byte
        {
            Unknown     = 0x00,
            Palma       = 0x01,
            Invalid     = 0xFF
        }

        /// <summary>
        /// Also byte-backed and written as the second byte of the image, right after the main type.
        /// </summary>
        public enum ProductTypeSub : byte
        {
            Unknown             = 0x00,
            PokeBall            = 0x01,
            Invalid             = 0xFF
        }

        /// <summary>
        /// Signed triple stored as int for YAML but emitted as three 16-bit values, six bytes in
        /// total.
        /// </summary>
        public class Vector3
        {
            public int X { get; set; }
            public int Y { get; set; }
            public int Z { get; set; }

            /// <summary>
            /// -1 marks "not set"; after the Int16 cast it becomes FF FF, matching the 0xFF fill
            /// used elsewhere.
            /// </summary>
            public Vector3()
            {
                this.X = -1;
                this.Y = -1;
                this.Z = -1;
            }

            public byte[] ToInt16Binary()
            {
                var list = new List<byte>();
                // The cast keeps only the low 16 bits, e.g. 70000 becomes 4464; bytes come out in
                // the machine's byte order per BitConverter.
                list.AddRange(BitConverter.GetBytes((Int16)this.X));
                list.AddRange(BitConverter.GetBytes((Int16)this.Y));
                list.AddRange(BitConverter.GetBytes((Int16)this.Z));
                return list.ToArray();
            }

            public override string ToString()
            {
                return string.Format("({0}, {1}, {2})", this.X, this.Y, this.Z);
            }
        }

        /// <summary>
        /// Two-component form of Vector3, four bytes when emitted as X then Y.
        /// </summary>
        public class Vector2
        {
            public int X { get; set; }
            public int Y { get; set; }

            public Vector2()
            {
                this.X = -1;
                this.Y = -1;
            }

            /// <summary>
            /// Same truncation and byte order as Vector3.ToInt16Binary.
            /// </summary>
            public byte[] ToInt16Binary()
            {
                var list = new List<byte>();
                list.AddRange(BitConverter.GetBytes((Int16)this.X));
                list.AddRange(BitConverter.GetBytes((Int16)this.Y));
                return list.ToArray();
            }

            public override string ToString()
            {
                return string.Format("({0}, {1})", this.X, this.Y);
            }
        }

        /// <summary>
        /// Nested block written as 30 bytes: 6 for the offset, 1+1 for the byte fields, 2+2+2 for
        /// the UInt16 fields, then 4x4 for the Vector2 fields.
        /// </summary>
        public class ModelInformation
        {
            public Vector3 SixAxisHorizontalOffset { get; set; }
            public byte AnalogStickXScaleDisable { get; set; }
            public byte AnalogStickNoise { get; set; }
            public UInt16 AnalogStickStroke { get; set; }
            public UInt16 CenterDeadZone { get; set; }
            public UInt16 OutSideDeadZone { get; set; }
            public Vector2 LowerStrokeMax { get; set; }
            public Vector2 LowerStrokeMin { get; set; }
            public Vector2 ImaginaryOriginLengthMax { get; set; }
            public Vector2 ImaginaryOriginLengthMin { get; set; }

            /// <summary>
            /// All-ones defaults so an unedited block serializes to 30 bytes of 0xFF.
            /// </summary>
            public ModelInformation()
            {
                this.SixAxisHorizontalOffset = new Vector3();
                this.AnalogStickXScaleDisable = 0xFF;
                this.AnalogStickNoise = 0xFF;
                this.AnalogStickStroke = 0xFFFF;
                this.CenterDeadZone = 0xFFFF;
                this.OutSideDeadZone = 0xFFFF;
                this.LowerStrokeMax = new Vector2();
                this.LowerStrokeMin = new Vector2();
                this.ImaginaryOriginLengthMax = new Vector2();
                this.ImaginaryOriginLengthMin = new Vector2();
            }

            /// <summary>
            /// Field order here defines the byte layout, so reordering lines changes the image.
            /// </summary>
            public byte[] ToBinary()
            {
                var list = new List<byte>();
                list.AddRange(this.SixAxisHorizontalOffset.ToInt16Binary());
                list.Add(this.AnalogStickXScaleDisable);
                list.Add(this.AnalogStickNoise);
                // UInt16 values need no cast; BitConverter gives exactly two bytes each.
                list.AddRange(BitConverter.GetBytes(this.AnalogStickStroke));
                list.AddRange(BitConverter.GetBytes(this.CenterDeadZone));
                list.AddRange(BitConverter.GetBytes(this.OutSideDeadZone));
                list.AddRange(this.LowerStrokeMax.ToInt16Binary());
                list.AddRange(this.LowerStrokeMin.ToInt16Binary());
                list.AddRange(this.ImaginaryOriginLengthMax.ToInt16Binary());
                list.AddRange(this.ImaginaryOriginLengthMin.ToInt16Binary());
                return list.ToArray();
            }

            /// <summary>
            /// One "name: value" line per field; the last line has no trailing newline.
            /// </summary>
            public override string ToString()
            {
                var str  = "";
                str += string.Format("SixAxisHorizontalOffset: {0}\n", this.SixAxisHorizontalOffset.ToString());
                str += string.Format("AnalogStickXScaleDisable: {0}\n", this.AnalogStickXScaleDisable);
                str += string.Format("AnalogStickNoise: {0}\n", this.AnalogStickNoise);
                str += string.Format("AnalogStickStroke: {0}\n", this.AnalogStickStroke);
                str += string.Format("CenterDeadZone: {0}\n", this.CenterDeadZone);
                str += string.Format("OutSideDeadZone: {0}\n", this.OutSideDeadZone);
                str += string.Format("LowerStrokeMax: {0}\n", LowerStrokeMax.ToString());
                str += string.Format("LowerStrokeMin: {0}\n", LowerStrokeMin.ToString());
                str += string.Format("ImaginaryOriginLengthMax: {0}\n", ImaginaryOriginLengthMax.ToString());
                str += string.Format("ImaginaryOriginLengthMin: {0}", ImaginaryOriginLengthMin.ToString());
                return str;
            }
        }

        public const UInt32 FactorySettingBaseAddress = 0xFF040000U;
        /// <summary>
        /// Size constants fix how many bytes each file-backed or string-backed field takes in the
        /// image.
        /// </summary>
        public const int PalmaCertificationPublicKeySizeByte = 60;
        public const int SfidaBdAddressSignatureSizeByte = 256;
        public const int SfidaCertificationPublicKeySizeByte = 16;
        public const int ManufacturingTestLogSizeByte = 256;
        public const int SerialNumberSizeByte = 16;

        /// <summary>
        /// YamlDotNet reads and writes this property under the capitalized key, not the C# property
        /// name.
        /// </summary>
        [YamlMember(Alias = "ProductTypeMain")]
        public ProductTypeMain productTypeMain { get; set; }

        [YamlMember(Alias = "ProductTypeSub")]
        public ProductTypeSub productTypeSub { get; set; }

        [YamlMember(Alias = "ModelInformation")]
        public ModelInformation modelInformation { get; set; }

        public Vector3 AccelerometerZeroOffset { get; set; }
        public Vector3 Accelerometer1gScale { get; set; }
        public Vector3 GyroscopeZeroOffset { get; set; }
        public Vector3 Gyroscope78RpmScale { get; set; }
        public Vector2 AnalogStickMax { get; set; }
        public Vector2 AnalogStickZero { get; set; }
        public Vector2 AnalogStickMin { get; set; }
        public UInt32 LvcCalibration { get; set; }
        public string PalmaCertificationPublicKeyFilePath { get; set; }
        public string SfidaBdAddressSignatureFilePath { get; set; }
        public string SfidaCertificationPublicKeyFilePath { get; set; }
        public string ManufactoringTestLogFilePath { get; set; }
        public UInt32 ContentId { get; set; }
        /// <summary>
        /// Getter normalizes to exactly 16 characters: "12345" becomes 11 zeros followed by
        /// "12345", and a 20-character value keeps its first 16; null or empty gives "".
        /// </summary>
        public string SerialNumber {
            get
            {
                if (string.IsNullOrEmpty(this.m_SerialNumber)) return "";
                // シリアルナンバーサイズが一定ではないのかもしれないので、一旦プロパティチェックで補正
                if (this.m_SerialNumber.Length < SerialNumberSizeByte)
                {
                    // Number of leading zeros needed to reach SerialNumberSizeByte characters.
                    var lackCount = SerialNumberSizeByte - this.m_SerialNumber.Length;
                    for (var i = 0; i < lackCount; i++)
                    {
                        // The padded value is written back into the field, so reading the property
                        // changes the stored string.
                        this.m_SerialNumber = "0" + this.m_SerialNumber;
                    }
                    return this.m_SerialNumber;
                }
                // 16 で足りているようなので、本来のファクトリー保存サイズに矯正
                return this.m_SerialNumber.Substring(0, SerialNumberSizeByte);
            }
            set
            {
                this.m_SerialNumber = value;
            }
        }

        private string m_SerialNumber;

        /// <summary>
        /// Every field starts at its unset marker; the paths are empty so no file is read for them
        /// at serialization time.
        /// </summary>
        public FactorySettings()
        {
            productTypeMain = ProductTypeMain.Invalid;
            productTypeSub = ProductTypeSub.Invalid;
            modelInformation = new ModelInformation();
            AccelerometerZeroOffset = new Vector3();
            Accelerometer1gScale = new Vector3();
            GyroscopeZeroOffset = new Vector3();
            Gyroscope78RpmScale = new Vector3();
            AnalogStickMax = new Vector2();
            AnalogStickZero = new Vector2();
            AnalogStickMin = new Vector2();
            LvcCalibration = 0xFFFFFFFF;
            PalmaCertificationPublicKeyFilePath = "";
            SfidaBdAddressSignatureFilePath = "";
            SfidaCertificationPublicKeyFilePath = "";
            ManufactoringTestLogFilePath = "";
            ContentId = 0xFFFFFFFF;
            SerialNumber = "";
        }

        /// <summary>
        /// Reads both Sfida blobs from their configured files (or 0xFF fill if the path is empty)
        /// before delegating; read this way, their lengths always pass the checks in the overload.
        /// </summary>
        public byte[] ToBinary()
        {
            return ToBinary(
                GetBytesFromFile(
                    ConvertDocumentPath(SfidaBdAddressSignatureFilePath), 
                    SfidaBdAddressSignatureSizeByte
                ),
                GetBytesFromFile(
                    ConvertDocumentPath(SfidaCertificationPublicKeyFilePath), 
                    SfidaCertificationPublicKeySizeByte
                )
            );
        }

        /// <summary>
        /// Builds the full image in fixed order: 2 type bytes, 30 model bytes, 24 sensor bytes, 12
        /// stick bytes, 4 LVC bytes, then 60+256+16+256 blob bytes, 4 content-id bytes and 16
        /// serial bytes, 680 in all for an ASCII serial.
        /// </summary>
        public byte[] ToBinary(byte[] sfidaBdAddressSignature, byte[] sfidaCertificationPublicKey)
        {
            var list = new List<byte>()
            {
                (byte)productTypeMain,
                (byte)productTypeSub,
            };
            list.AddRange(modelInformation.ToBinary());
            list.AddRange(AccelerometerZeroOffset.ToInt16Binary());
            list.AddRange(Accelerometer1gScale.ToInt16Binary());
            list.AddRange(GyroscopeZeroOffset.ToInt16Binary());
            list.AddRange(Gyroscope78RpmScale.ToInt16Binary());
            list.AddRange(AnalogStickMax.ToInt16Binary());
            list.AddRange(AnalogStickZero.ToInt16Binary());
            list.AddRange(AnalogStickMin.ToInt16Binary());
            list.AddRange(BitConverter.GetBytes(LvcCalibration));
            // The Palma key is read from its file here, so a missing file throws
            // FileNotFoundException before the Sfida length checks run.
            list.AddRange(GetBytesFromFile(ConvertDocumentPath(PalmaCertificationPublicKeyFilePath), PalmaCertificationPublicKeySizeByte));
            // Caller-supplied blobs must already be the exact size; unlike file input they are not
            // padded or cut.
            if(sfidaBdAddressSignature.Length != FactorySettings.SfidaBdAddressSignatureSizeByte)
            {
                throw new Exception(string.Format("SfidaBdAddressSignatureSize Invalid : {0}", sfidaBdAddressSignature.Length));
            }
            list.AddRange(sfidaBdAddressSignature);
            if(sfidaCertificationPublicKey.Length != FactorySettings.SfidaCertificationPublicKeySizeByte)
            {
                throw new Exception(string.Format("SfidaCertificationPublicKeySize Invalid : {0}", sfidaCertificationPublicKey.Length));
            }
            list.AddRange(sfidaCertificationPublicKey);
            // The test log is padded with 0xFF or truncated to 256 bytes like the other
            // file-backed fields.
            list.AddRange(GetBytesFromFile(ConvertDocumentPath(ManufactoringTestLogFilePath), ManufacturingTestLogSizeByte));
            list.AddRange(BitConverter.GetBytes(ContentId));
            // Reading SerialNumber here applies the 16-character normalization before encoding.
            list.AddRange(GetByteFromString(SerialNumber));
            return list.ToArray();
        }

        /// <summary>
        /// An empty string yields 16 bytes of 0xFF; otherwise the UTF-8 bytes are used, which is 16
        /// bytes when all 16 characters are single-byte in UTF-8.
        /// </summary>
        private byte[] GetByteFromString(string str)
        {
            if (string.IsNullOrEmpty(str)) return NewInvalidBytes(SerialNumberSizeByte);
            return Encoding.UTF8.GetBytes(str);
        }

        /// <summary>
        /// Keeps only the file name and places it beside the YAML document: "keys/a.bin" with
        /// FileName "C:\work\fs.yaml" gives "C:\work\a.bin".
        /// </summary>
        private string ConvertDocumentPath(string filePath)
        {
            // Empty stays empty so GetBytesFromFile falls back to 0xFF fill, and FileName is not
            // consulted.
            if (string.IsNullOrEmpty(filePath)) return string.Empty;
            // Resolving FileName to a full path first gives a usable directory even when FileName
            // is relative.
            var yamlDir = Path.GetDirectoryName(Path.GetFullPath(this.FileName));
            var fileName = Path.GetFileName(filePath);
            return Path.Combine(yamlDir, fileName);
        }

        /// <summary>
        /// 0xFF is the "invalid" fill used for every unset or short field.
        /// </summary>
        private static byte[] NewInvalidBytes(int size)
        {
            var result = new byte[size];
            for (var i = 0; i < size; i++)
            {
                result[i] = 0xFF;
            }
            return result;
        }

        /// <summary>
        /// Forces an array to exactly size bytes: a 40-byte input with size 60 gains 20 bytes of
        /// 0xFF, and a 300-byte input with size 256 keeps its first 256.
        /// </summary>
        private static byte[] ResizeAndFillInvalidByte(byte[] array, int size)
        {
            if (array.Length < size)
            {
                var result = new List<byte>(array);
                var fill = NewInvalidBytes(size - array.Length);
                result.AddRange(fill);
                return result.ToArray();
            }
            else
            {
                // Also covers the equal-length case, returning a copy of the same bytes.
                return array.Take(size).ToArray();
            }
        }

        /// <summary>
        /// Empty path means "not configured" and yields all 0xFF; a configured path that does not
        /// exist throws rather than silently filling.
        /// </summary>
        private static byte[] GetBytesFromFile(string filePath, int size)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                // 指定されたファイルが存在しなければ例外
                if (File.Exists(filePath))
                {
                    return ResizeAndFillInvalidByte(File.ReadAllBytes(filePath), size);
                }
                else
                {
                    // The exception message is the resolved path, i.e. the YAML directory joined
                    // with the file name.
                    throw new FileNotFoundException(filePath);
                }
            }
            else
            {
                // 無指定の場合は全部無効値で埋める
                return NewInvalidBytes(size);
            }
        }

        /// <summary>
        /// Indented dump grouped by category; file paths are shown resolved against the YAML
        /// directory, so FileName must be usable for any non-empty path.
        /// </summary>
        public override string ToString()
        {
            var str = "";
            str += "ProductType:\n";
            str += string.Format("   Main:   {0}\n", productTypeMain);
            str += string.Format("   Sub:    {0}\n", productTypeSub);
            str += "ModelInformation:\n";
            str += string.Format("   SixAxisHorizontalOffset:    {0}\n", modelInformation.SixAxisHorizontalOffset.ToString());
            str += string.Format("   AnalogStickXScaleDisable:   {0}\n", modelInformation.AnalogStickXScaleDisable);
            str += string.Format("   AnalogStickNoise:           {0}\n", modelInformation.AnalogStickNoise);
            str += string.Format("   AnalogStickStroke:          {0}\n", modelInformation.AnalogStickStroke);
            str += string.Format("   CenterDeadZone:             {0}\n", modelInformation.CenterDeadZone);
            str += string.Format("   OutSideDeadZone:            {0}\n", modelInformation.OutSideDeadZone);
            str += string.Format("   LowerStrokeMax:             {0}\n", modelInformation.LowerStrokeMax.ToString());
            str += string.Format("   LowerStrokeMin:             {0}\n", modelInformation.LowerStrokeMin.ToString());
            str += string.Format("   ImaginaryOriginLengthMax:   {0}\n", modelInformation.ImaginaryOriginLengthMax.ToString());
            str += string.Format("   ImaginaryOriginLengthMin:   {0}\n", modelInformation.ImaginaryOriginLengthMin.ToString());
            str += "SixAxisSensor:\n";
            str += string.Format("   AccelerometerZeroOffset: {0}\n", AccelerometerZeroOffset.ToString());
            str += string.Format("   Accelerometer1gScale:    {0}\n", Accelerometer1gScale.ToString());
            str += string.Format("   GyroscopeZeroOffset:     {0}\n", GyroscopeZeroOffset.ToString());
            str += string.Format("   Gyroscope78RpmScale:     {0}\n", Gyroscope78RpmScale.ToString());
            str += "AnalogStick:\n";
            str += string.Format("   Max:    {0}\n", AnalogStickMax.ToString());
            str += string.Format("   Zero:   {0}\n", AnalogStickZero.ToString());
            str += string.Format("   Min:    {0}\n", AnalogStickMin.ToString());
            str += string.Format("LvcCalibration: {0}\n", LvcCalibration);
            str += "PalmaCertificationPublicKeyFilePath:\n";
            // Same ConvertDocumentPath call as the unqualified ones below; the this prefix makes
            // no difference.
            str += string.Format("   Path: {0}\n", this.ConvertDocumentPath(PalmaCertificationPublicKeyFilePath));
            str += "SfidaBdAddressSignatureFilePath:\n";
            str += string.Format("   Path: {0}\n", ConvertDocumentPath(SfidaBdAddressSignatureFilePath));
            str += "SfidaCertificationPublicKeyFilePath:\n";
            str += string.Format("   Path: {0}\n", ConvertDocumentPath(SfidaCertificationPublicKeyFilePath));
            str += "ManufactoringTestLogFilePath:\n";
            str += string.Format("   Path: {0}\n", ConvertDocumentPath(ManufactoringTestLogFilePath));
            str += string.Format("ContentId: {0}\n", ContentId);
            // Going through the property means printing also pads the stored serial number.
            str += string.Format("SerialNumber: {0}", SerialNumber);
            return str;
        }
    }
}
