namespace Dalmemex.OPC.Common
{
    /// <summary> Уровень журнала OPC-сервера. Хранится в файлах числом. </summary>
    public enum LogLevel
    {
        Opc_LogLevel_None,
        Opc_LogLevel_Error,
        Opc_LogLevel_Warning,
        Opc_LogLevel_Info,
        Opc_LogLevel_Debug
    }

    /// <summary> Тип контроллера. </summary>
    public enum DeviceType
    {
        OvenCP2,
        OvenMK2
    }

    /// <summary> Тип подключения к контроллеру. </summary>
    public enum ConnectionType
    {
        Serial,
        Udp
    }

    /// <summary> Код скорости обмена по последовательному порту. </summary>
    public enum BaudrateCodeCPU2
    {
        _110,
        _150,
        _300,
        _600,
        _1200,
        _1800,
        _2400,
        _4800,
        _7200,
        _9600,
        _14400,
        _19200,
        _38400,
        _57600,
        _115200
    }

    /// <summary> Тип переменной в программе контроллера. </summary>
    public enum TagIsaType
    {
        Boolean,
        Int,
        Time
    }

    /// <summary> Тип тега OPC-сервера. </summary>
    public enum TagOPCType
    {
        Bool,
        Int,
        Float
    }
}
