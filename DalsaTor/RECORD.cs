namespace DalsaTor
{
    /// <summary>
    /// Groups are numbered 0 to 11 in listed order. Inserting one in the middle shifts every later
    /// index. SIZE is the group count, 12.
    /// </summary>
    public enum RECORD
    {
        WORK_CHRONO,	// суточный рабочий архив
        ANALOG_VALUES,	// значения аналоговых входов
        AVAR_PRED_SIT,	// х-р текущего состояния аварийно-предаварийной сигнализации
        SYS_SOST,		// cистемные состояния
        SOST_INPUTS,	// состояния дискретных входов
        SOST_OUTPUTS,	// состояния выходных реле
        COMMON,			// общие сведения
        SOST_K,			// контакты
        SOST_REG,		// алгоритмы
        SOST_MECH,		// логическая сборка
        SOST_NASOS,		// насосы ГПА
        SOST_NASOS_GR,	// насосы с группы
        SIZE
    }

}
