/*
 * Keeps one packed binary save record, exposes each of its fields as a YAML-named property, and
 * turns the record into raw bytes. The constructor starts every byte of the record at 0xFF by
 * reading an all-0xFF buffer back as the struct. As a result, unset enum fields read as their
 * Invalid value, unset uint fields read as uint.MaxValue, and DataBaseIdentificationVersion reads
 * as -1. Every property reads and writes the one private struct directly, so YAML data and the
 * byte output always reflect the same values. ToByteArray marshals that struct into a buffer
 * pre-filled with 0xFF.
 */
using System;
using System.Runtime.InteropServices;

using YamlDotNet.Serialization;


namespace Cyletec
{
    public class SystemSaveData : YamlSerializableDocument<SystemSaveData>
    {
        public enum BuddyType : uint
        {
            Empty = 0,
            MainNo1 = 1,
            MainNo2 = 2,
            SubNo1 = 3,
            Download = 4,
            Max = 5,
            Invalid = uint.MaxValue
        }

        public enum MuteSettingType : byte
        {
            MuteOn = 0,
            VibrationOnly = 1,
            MuteOff = 2,
            Max = 3,
            Invalid = byte.MaxValue
        }

        public enum ContentsStateType : byte
        {
            NotGet = 0,
            AlreadyGet = 1,
            Max = 2,
            Invalid = byte.MaxValue
        }

        public enum StepCounterStateType : byte
        {
            Disable = 0,
            Enable = 1,
            Max = 2,
            Invalid = byte.MaxValue
        }

        public const uint SystemSaveDataBaseAddress = 0xFF041000;

        /// <summary>
        /// Pack = 1 removes padding, so fields sit back to back in declaration order at their
        /// underlying sizes. That is 16 bytes for the four counters, 4 for Buddy (uint), 3 for the
        /// byte enums, 4 for the Int32 and 20 for the last five uints, 47 bytes in all. Reordering
        /// fields or changing an enum's underlying type changes the byte output.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct SystemSaveDataSet
        {
            public uint StepCounts;
            public uint CatchCounts;
            public uint VisitCounts;
            public uint WinBattles;
            public BuddyType Buddy;
            public MuteSettingType MuteSetting;
            public ContentsStateType ContentsState;
            public StepCounterStateType StepCounterState;
            public Int32 DataBaseIdentificationVersion;
            public uint NextCoaxStepCounts;
            public uint CoaxStepCountCoefficient;
            public uint CoaxParameter1;
            public uint CoaxParameter2;
            public uint CoaxParameter3;
        }

        /// <summary>
        /// The only storage for the record; the properties below hold no state of their own.
        /// </summary>
        private SystemSaveDataSet systemSaveDataSet;

		/// <summary>
		/// The alias fixes the YAML key separately from the property name.
		/// </summary>
		[YamlMember(Alias = "StepCounts")]
		public uint StepCounts { get { return systemSaveDataSet.StepCounts; } set { systemSaveDataSet.StepCounts = value; } }

		[YamlMember(Alias = "CatchCounts")]
		public uint CatchCounts { get { return systemSaveDataSet.CatchCounts; } set { systemSaveDataSet.CatchCounts = value; } }

		[YamlMember(Alias = "VisitCounts")]
		public uint VisitCounts { get { return systemSaveDataSet.VisitCounts; } set { systemSaveDataSet.VisitCounts = value; } }

		[YamlMember(Alias = "WinBattles")]
		public uint WinBattles { get { return systemSaveDataSet.WinBattles; } set { systemSaveDataSet.WinBattles = value; } }

		[YamlMember(Alias = "Buddy")]
		public BuddyType Buddy { get { return systemSaveDataSet.Buddy; } set { systemSaveDataSet.Buddy = value; } }

		[YamlMember(Alias = "MuteSetting")]
		public MuteSettingType MuteSetting { get { return systemSaveDataSet.MuteSetting; } set { systemSaveDataSet.MuteSetting = value; } }

		[YamlMember(Alias = "ContentsState")]
		public ContentsStateType ContentsState { get { return systemSaveDataSet.ContentsState; } set { systemSaveDataSet.ContentsState = value; } }

		[YamlMember(Alias = "StepCounterState")]
		public StepCounterStateType StepCounterState { get { return systemSaveDataSet.StepCounterState; } set { systemSaveDataSet.StepCounterState = value; } }

		[YamlMember(Alias = "DataBaseIdentificationVersion")]
		public Int32 DataBaseIdentificationVersion { get { return systemSaveDataSet.DataBaseIdentificationVersion; } set { systemSaveDataSet.DataBaseIdentificationVersion = value; } }

		[YamlMember(Alias = "NextCoaxStepCounts")]
		public uint NextCoaxStepCounts { get { return systemSaveDataSet.NextCoaxStepCounts; } set { systemSaveDataSet.NextCoaxStepCounts = value; } }

		[YamlMember(Alias = "CoaxStepCountCoefficient")]
		public uint CoaxStepCountCoefficient { get { return systemSaveDataSet.CoaxStepCountCoefficient; } set { systemSaveDataSet.CoaxStepCountCoefficient = value; } }

		[YamlMember(Alias = "CoaxParameter1")]
		public uint CoaxParameter1 { get { return systemSaveDataSet.CoaxParameter1; } set { systemSaveDataSet.CoaxParameter1 = value; } }

		[YamlMember(Alias = "CoaxParameter2")]
		public uint CoaxParameter2 { get { return systemSaveDataSet.CoaxParameter2; } set { systemSaveDataSet.CoaxParameter2 = value; } }

		[YamlMember(Alias = "CoaxParameter3")]
		public uint CoaxParameter3 { get { return systemSaveDataSet.CoaxParameter3; } set { systemSaveDataSet.CoaxParameter3 = value; } }

        /// <summary>
        /// Starts with every field set to all-ones rather than zero, so a fresh object reports, for
        /// example, Buddy as Invalid and not Empty.
        /// </summary>
        public SystemSaveData()
        {
            systemSaveDataSet = GetInvalidStructure<SystemSaveDataSet>();
        }

        /// <summary>
        /// Returns exactly Marshal.SizeOf of the struct (47 bytes), with multi-byte fields in the
        /// machine's native byte order.
        /// </summary>
        public byte[] ToByteArray()
        {
            return StructureToByteArray(systemSaveDataSet);
        }

        /// <summary>
        /// The buffer is arraySize bytes long and must be at least Marshal.SizeOf(obj), because
        /// StructureToPtr writes the full struct. Any bytes past the struct stay 0xFF.
        /// </summary>
        static byte[] StructureToByteArray(object obj, int arraySize)
        {
            byte[] data = NewInvalidBytes(arraySize);
            // Pinning keeps the garbage collector from moving the array while StructureToPtr
            // writes through its raw address.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);

            // false is passed because the buffer holds no earlier marshalled structure to release
            // first.
            Marshal.StructureToPtr(obj, handle.AddrOfPinnedObject(), false);
            handle.Free();

            return data;
        }

        static byte[] StructureToByteArray(object obj)
        {
            // Sizing the buffer to the struct itself leaves no trailing 0xFF bytes.
            return StructureToByteArray(obj, Marshal.SizeOf(obj));
        }

        /// <summary>
        /// Returns a buffer with every byte set to 0xFF; a size of 0 yields an empty array.
        /// </summary>
        static byte[] NewInvalidBytes(int size)
        {
            var data = new byte[size];
            for (int i = 0; i < size; i++)
            {
                data[i] = byte.MaxValue;
            }
            return data;
        }

        /// <summary>
        /// Copies size bytes of 0xFF into unmanaged memory and reads them back as T, so every field
        /// comes out all-ones. For example, a MuteSettingType byte reads 255, which is Invalid.
        /// </summary>
        static T GetInvalidStructure<T>()
        {
            int size = Marshal.SizeOf(typeof(T));
            var data = NewInvalidBytes(size);
            IntPtr ptr = Marshal.AllocHGlobal(size);

            Marshal.Copy(data, 0, ptr, size);
            var obj = (T)Marshal.PtrToStructure(ptr, typeof(T));

            // PtrToStructure has already copied the values into obj, so the unmanaged block can be
            // released before returning.
            Marshal.FreeHGlobal(ptr);
            return obj;
        }
    }
}
