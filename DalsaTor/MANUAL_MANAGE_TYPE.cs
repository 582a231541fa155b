namespace DalsaTor
{
    /// <summary>
    /// Fields are numbered 0 to 5. SIZE is their count, 6, and stays last.
    /// </summary>
    public enum MANUAL_MANAGE_TYPE
    {
        MECH_TYPE, //Тип механизма
        MECH_NO, //Номер механизма
        CMD, //Команда
        TOUT, //Время выполнения
        EXE, //повторение команды "Выполнить"
        RESULT, //Результат

        SIZE
    }
}
