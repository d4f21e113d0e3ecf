// Stand-in for the vendor fingerprint SDK (not the vendor's code): its exception, error codes and enums.
using System;

namespace Sagem.MorphoKit
{
    /// <summary>The SDK's failure: every stand-in call throws this with one of the codes below.</summary>
    public class MorphoKitException : Exception
    {
        public MorphoKitException(int errorCode)
            : base("SDK error 0x" + errorCode.ToString("X"))
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }

    public enum MKErrors
    {
        MK_INTERNAL_ERROR = 0x65,
        MK_BAD_PARAMETER = 0x66
    }

    public enum TemplateFormat
    {
        MORPHO_PK_COMP = 0,
        MORPHO_PK_NORMAL = 1,
        MK_ISO_FMR = 2,
        MK_ANSI_378 = 3,
        MK_ISO_FMC_NS = 4,
        MK_ISO_FMC_CS = 5
    }

    /// <summary>0 is left unnamed: an algorithm that was never set.</summary>
    public enum CoderAlgorithm
    {
        MORPHO_FAST_COMPACT_COMP_CODE = 1,
        MORPHO_NORMAL_COMPACT_COMP_CODE = 2,
        MORPHO_ACCURATE_COMPACT_COMP_CODE = 3
    }

    /// <summary>Finger positions: 0 is an unknown finger.</summary>
    public enum MinDESet
    {
        BOTH_EYES_OR_UNKNOWN = 0
    }

    public enum MinutiaeListType
    {
        MERTEMPLATE_CONVENTION = 0
    }
}
