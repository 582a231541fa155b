namespace Vkt8
{
    /// <summary>
    /// Date and time as the device keeps them: day, month, year - 2000, hour, minute, second.
    /// </summary>
    public struct TChrono
    {
        public byte Day, Month, Year, Hour, Min, Sec;
    }

    /// <summary>
    /// TChrono as signed bytes with two spare bytes (8 bytes in all).
    /// </summary>
    public struct HourDate
    {
        public sbyte Day, Month, Year, Hour, Min, Sec, Reserve1, Reserve2;
    }

    /// <summary>
    /// A date packed in 32 bits (see CCmpChronology.HourDateResetToTChrono).
    /// </summary>
    public struct HourDateReset
    {
        public uint Packed;
    }

    // The device's memory image and its records. The code reaches every field by its byte offset,
    // so each struct is a block of the size the code states; the offsets are listed in README.md
    // ("VKT-8 register image").

    public unsafe struct TAllModbusDataSlave { public fixed byte Data[0xcb34]; }

    public unsafe struct TUnitNumbers { public fixed byte Data[0xe8]; }

    /// <summary>
    /// A record of 36 header bytes (the record's TChrono first) and four blocks of 1152 bytes for
    /// 8 warm pipes, 8 warm inputs and 8 external parameters each, padded to 8 bytes.
    /// </summary>
    public unsafe struct TModbusDataRecord_WarmExt { public fixed byte Data[0x1228]; }

    /// <summary>
    /// A record of 36 header bytes (the record's TChrono first) and four blocks of 536 bytes for 4
    /// gas pipes and 8 external parameters each, padded to 8 bytes.
    /// </summary>
    public unsafe struct TModbusDataRecord_GasExt { public fixed byte Data[0x888]; }

    /// <summary>
    /// A log entry: its TChrono, then its text (NUL-terminated).
    /// </summary>
    public unsafe struct TModbusChangeBdRecord { public fixed byte Data[76]; }

    public unsafe struct TModbusAdminRecord { public fixed byte Data[76]; }

    /// <summary>
    /// The records of one archive that one unit has: the dates of the oldest and of the newest
    /// record, the place of the oldest in the archive's ring and their count.
    /// </summary>
    public struct TArchRange
    {
        public TChrono First, Last;
        public ushort FirstIdx, Count;
    }

    /// <summary>
    /// One TArchRange (16 bytes) for each unit type (5), unit (32) and archive type up to the
    /// register archive (6).
    /// </summary>
    public unsafe struct TArchRangeStruct { public fixed byte Data[5 * 32 * 6 * 16]; }
}
