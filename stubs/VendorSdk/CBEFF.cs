// Stand-in for the vendor fingerprint SDK (not the vendor's code): CBEFF records. MK_STD_BIR is laid
// out after CBEFF's byte-oriented patron format: version, which optional fields are set, BIR and BDB
// lengths, the header fields, then the data block. MK_BIR is the same behind a leading byte of its own.
using System;

namespace Sagem.MorphoKit
{
    public enum BIR_Type
    {
        MK_BIR = 1,
        MK_STD_BIR = 2
    }

    public enum EncryptionOption
    {
        NO_ENCRYPTION = 0,
        ENCRYPTION = 1
    }

    public enum IntegrityOption
    {
        NO_INTEGRITY = 0,
        INTEGRITY = 1
    }

    /// <summary>A mask of 24 bits, one a modality.</summary>
    public enum BiometricType
    {
        NO_INFORMATION = 0,
        FINGER = 8
    }

    public enum ProcessedLevel
    {
        RAW = 1,
        INTERMEDIATE = 2,
        PROCESSED = 4
    }

    public enum Purpose
    {
        VERIFY = 1,
        IDENTIFY = 2,
        ENROLL = 3,
        ENROLL_FOR_VERIFICATION_ONLY = 4,
        ENROLL_FOR_IDENTIFICATION_ONLY = 5,
        AUDIT = 6
    }

    /// <summary>-2 not supported, -1 not set, else 0 to 100.</summary>
    public enum Quality
    {
        NOT_SUPPORTED = -2,
        NOT_SET = -1
    }

    public interface ICBEFFResult
    {
        byte[] Buffer { get; }
        int Result { get; }
    }

    public class CBEFF
    {
        private const byte Version = 0x01;
        private const byte OwnPrefix = 0x4D;
        private const int Header = 22;

        private class WriteResult : ICBEFFResult
        {
            public byte[] Buffer { get; set; }
            public int Result { get; set; }
        }

        private uint _formatOwner, _formatType;
        private EncryptionOption _encryption;
        private IntegrityOption _integrity;
        private BiometricType _biometricType;
        private ProcessedLevel _processedLevel;
        private Purpose _purpose;
        private Quality _quality;
        private byte[] _block = new byte[0];

        private static int Check(int value, bool valid)
        {
            if (!valid)
                throw new MorphoKitException((int)MKErrors.MK_BAD_PARAMETER);
            return value;
        }

        public uint FormatOwner
        {
            get { return _formatOwner; }
            set { _formatOwner = (uint)Check((int)value, value <= 0xFFFF); FormatOwnerIsSet = true; }
        }

        public uint FormatType
        {
            get { return _formatType; }
            set { _formatType = (uint)Check((int)value, value <= 0xFFFF); FormatTypeIsSet = true; }
        }

        public EncryptionOption EncryptionOption
        {
            get { return _encryption; }
            set { _encryption = (EncryptionOption)Check((int)value, Enum.IsDefined(typeof(EncryptionOption), value)); EncryptionOptionIsSet = true; }
        }

        public IntegrityOption IntegrityOption
        {
            get { return _integrity; }
            set { _integrity = (IntegrityOption)Check((int)value, Enum.IsDefined(typeof(IntegrityOption), value)); IntegrityOptionIsSet = true; }
        }

        public BiometricType BiometricType
        {
            get { return _biometricType; }
            set { _biometricType = (BiometricType)Check((int)value, value >= 0 && (int)value <= 0xFFFFFF); BiometricTypeIsSet = true; }
        }

        public ProcessedLevel ProcessedLevel
        {
            get { return _processedLevel; }
            set { _processedLevel = (ProcessedLevel)Check((int)value, Enum.IsDefined(typeof(ProcessedLevel), value)); ProcessedLevelIsSet = true; }
        }

        public Purpose Purpose
        {
            get { return _purpose; }
            set { _purpose = (Purpose)Check((int)value, Enum.IsDefined(typeof(Purpose), value)); PurposeIsSet = true; }
        }

        public Quality Quality
        {
            get { return _quality; }
            set { _quality = (Quality)Check((int)value, value >= Quality.NOT_SUPPORTED && (int)value <= 100); QualityIsSet = true; }
        }

        /// <summary>Empty, never null, while unset.</summary>
        public byte[] BiometricDataBlock
        {
            get { return _block; }
            set { _block = value ?? new byte[0]; }
        }

        public bool FormatOwnerIsSet { get; private set; }
        public bool FormatTypeIsSet { get; private set; }
        public bool EncryptionOptionIsSet { get; private set; }
        public bool IntegrityOptionIsSet { get; private set; }
        public bool BiometricTypeIsSet { get; private set; }
        public bool ProcessedLevelIsSet { get; private set; }
        public bool PurposeIsSet { get; private set; }
        public bool QualityIsSet { get; private set; }

        private static void Put(byte[] d, int p, long value, int bytes)
        {
            for (int i = 0; i < bytes; i++)
                d[p + i] = (byte)(value >> 8 * (bytes - 1 - i));
        }

        private static int Get(byte[] d, int p, int bytes)
        {
            int value = 0;
            for (int i = 0; i < bytes; i++)
                value = value << 8 | d[p + i];
            return value;
        }

        /// <summary>Needs the format owner, the format type and a data block.</summary>
        public ICBEFFResult Write(BIR_Type type)
        {
            if (!FormatOwnerIsSet || !FormatTypeIsSet || _block.Length == 0)
                return new WriteResult { Result = (int)MKErrors.MK_BAD_PARAMETER };
            int start = type == BIR_Type.MK_BIR ? 1 : 0;
            byte[] d = new byte[start + Header + _block.Length];
            d[0] = OwnPrefix;
            d[start] = Version;
            d[start + 1] = (byte)((EncryptionOptionIsSet ? 1 : 0) | (IntegrityOptionIsSet ? 2 : 0) | (BiometricTypeIsSet ? 4 : 0)
                | (ProcessedLevelIsSet ? 8 : 0) | (PurposeIsSet ? 16 : 0) | (QualityIsSet ? 32 : 0));
            Put(d, start + 2, Header + _block.Length, 4);
            Put(d, start + 6, _block.Length, 4);
            d[start + 10] = (byte)_encryption;
            d[start + 11] = (byte)_integrity;
            Put(d, start + 12, (int)_biometricType, 3);
            d[start + 15] = (byte)_processedLevel;
            d[start + 16] = (byte)_purpose;
            d[start + 17] = (byte)(sbyte)_quality;
            Put(d, start + 18, _formatOwner, 2);
            Put(d, start + 20, _formatType, 2);
            Array.Copy(_block, 0, d, start + Header, _block.Length);
            return new WriteResult { Buffer = d, Result = 0 };
        }

        /// <summary>0 and the fields set, or non-zero for a buffer that isn't a whole record of that type.</summary>
        public int Load(byte[] buffer, BIR_Type type)
        {
            int start = type == BIR_Type.MK_BIR ? 1 : 0;
            if (buffer == null || buffer.Length < start + Header || (start == 1 && buffer[0] != OwnPrefix) || buffer[start] != Version
                || Get(buffer, start + 2, 4) != buffer.Length - start || Get(buffer, start + 6, 4) != buffer.Length - start - Header)
                return (int)MKErrors.MK_BAD_PARAMETER;
            Clear();
            try
            {
                int set = buffer[start + 1];
                FormatOwner = (uint)Get(buffer, start + 18, 2);
                FormatType = (uint)Get(buffer, start + 20, 2);
                if ((set & 1) != 0)
                    EncryptionOption = (EncryptionOption)buffer[start + 10];
                if ((set & 2) != 0)
                    IntegrityOption = (IntegrityOption)buffer[start + 11];
                if ((set & 4) != 0)
                    BiometricType = (BiometricType)Get(buffer, start + 12, 3);
                if ((set & 8) != 0)
                    ProcessedLevel = (ProcessedLevel)buffer[start + 15];
                if ((set & 16) != 0)
                    Purpose = (Purpose)buffer[start + 16];
                if ((set & 32) != 0)
                    Quality = (Quality)(sbyte)buffer[start + 17];
            }
            catch (MorphoKitException)
            {
                Clear();
                return (int)MKErrors.MK_BAD_PARAMETER;
            }
            _block = new byte[buffer.Length - start - Header];
            Array.Copy(buffer, start + Header, _block, 0, _block.Length);
            return 0;
        }

        public void Clear()
        {
            FormatOwnerIsSet = FormatTypeIsSet = EncryptionOptionIsSet = IntegrityOptionIsSet = false;
            BiometricTypeIsSet = ProcessedLevelIsSet = PurposeIsSet = QualityIsSet = false;
            _block = new byte[0];
        }
    }
}
