namespace Dalmemex.OPC.Configurator.Contracts
{
    /// <summary>
    /// Модуль программы.
    /// </summary>
    internal interface IModule
    {
        /// <summary> Инициализация модуля. </summary>
        void Initialize();
    }
}
