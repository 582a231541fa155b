namespace DalsaTor
{
    /// <summary>
    /// Strings are numbered 0 to 5 in listed order. SIZE is the count, 6, so insert new entries
    /// before it.
    /// </summary>
    public enum DEVICE_INFO_TYPE
    {    
        STR_DEVICE_TYPE, // подтип контроллера
        STR_SOFTWARE_VERSION, // версия ПО контроллера
        STR_HARDWARE_VERSION, // версия "железа" контроллера
        STR_BYTE_ORDER, // порядок байт в формате с плавающей точкой (байт = 16 бит)
        STR_WORD_ORDER, // порядок слов в формате с плавающей точкой (слово = 32 бита)
        STR_RELEASE_DATE, // дата выпуска контроллера
        SIZE
    }
}
