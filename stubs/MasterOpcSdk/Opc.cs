// Stand-in for the OPC server's SDK (not on this machine): the OPC value and quality types the
// driver uses, with only the members it calls.
using System;

namespace InSAT.OPC
{
    /// <summary>Quality codes as in OPC DA (status bits 0xC0, substatus bits 0x3C).</summary>
    public enum OpcQuality
    {
        Bad = 0x00, BAD = Bad, OPC_QUALITY_BAD = Bad, Null = Bad,
        Bad_ConfigurationError = 0x04, BAD_CONFIG_ERROR = Bad_ConfigurationError,
        NotFound = 0x08,
        Timeout = 0x14,
        Bad_CommFailure = 0x18, BAD_COMM_FAILURE = Bad_CommFailure, BadCommFailure = Bad_CommFailure,
        CommFailure = Bad_CommFailure, COMM_FAILURE = Bad_CommFailure, OPC_QUALITY_COMM_FAILURE = Bad_CommFailure,
        BadOutOfService = 0x1C, BAD_OUT_OF_SERVICE = BadOutOfService,
        Uncertain = 0x40,
        Uncertain_LastUsableValue = 0x44,
        UncertainEUExceeded = 0x54,
        Good = 0xC0, GOOD = Good,
    }

    public enum OpcQualityStatus { Bad = 0x00, Good = 0xC0 }

    public enum OpcLimit { None = 0 }

    public class OpcValue
    {
        public OpcValue(object value, OpcQuality quality, DateTime time)
        {
            Value = value;
            Quality = quality;
            Time = time;
        }

        public object Value { get; }
        public OpcQuality Quality { get; }
        public DateTime Time { get; }
    }
}

namespace InSAT.WinApi
{
    public enum OPCError { S_OK = 0, E_FAIL = unchecked((int)0x80004005) }
}
