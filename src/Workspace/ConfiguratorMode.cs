namespace Dalmemex.OPC.Configurator.Workspace
{
    /// <summary>
    /// Режим работы конфигуратора.
    /// </summary>
    public enum ConfiguratorMode
    {
        /// <summary> Проект не открыт. </summary>
        StartPage,

        /// <summary> Редактирование проекта. </summary>
        Design
    }
}
