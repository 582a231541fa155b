namespace DalsaTor
{
    /// <summary>
    /// Flags are numbered 0 to 3. SIZE is the count, 4, and must stay last.
    /// </summary>
    public enum CONNECTION_PARAMS_TYPE
    {
        CONNECTION_STATE, // состояние соединения(был ли инициализирован поток обмена)
        MODEM_CONNECTED, // подключен ли к модему   
        READY_4_DISCONNECT, // готовность к отключению
        CAN_DISCONNECT, // можно ли отключить связь с модемом
        SIZE
    }
}
