namespace ObtaTro
{
    public enum MANUAL_MANAGE_TYPE
    {
        MECH_TYPE,
        MECH_NO,
        CMD,
        TOUT,
        EXE,
        RESULT,
        /// <summary>
        /// SIZE stays one past RESULT, giving 6 here; moving RESULT or adding after it without
        /// updating SIZE leaves the count short.
        /// </summary>
        SIZE = RESULT + 1
    }

    public enum PUSK_STOP_TYPE
    {
        PASSWORD,
        CMD,
        RESULT,
        SIZE = RESULT + 1
    }

    public enum ABSTRACT_PARAMS_TYPE
    {
        PAR_NO,
        VALUE,
        EXT_VALUE,
        PASSWORD,
        EXE,
        RESULT,
        SIZE = RESULT + 1
    }

    /// <summary>
    /// Members keep their listed order from 0 to 5, so a reordering changes which number each
    /// string field gets.
    /// </summary>
    public enum DEVICE_INFO_TYPE
    {
        STR_DEVICE_TYPE,      // Номер модели устройства
        STR_SOFTWARE_VERSION,   // Номер версии прикладного программного обеспечения, установленного на устройстве.
        STR_HARDWARE_VERSION,   // Номер версии аппаратной составляющей устройства.
        STR_BYTE_ORDER,
        STR_WORD_ORDER,
        STR_RELEASE_DATE,      // Дата производства

        SIZE = STR_RELEASE_DATE + 1
    }
}
