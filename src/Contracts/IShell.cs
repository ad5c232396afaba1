using Dalmemex.OPC.Configurator.Workspace;

namespace Dalmemex.OPC.Configurator.Contracts
{
    /// <summary>
    /// Главное окно программы.
    /// </summary>
    internal interface IShell
    {
        /// <summary> Путь к папке по умолчанию для сохранения нового проекта. </summary>
        string ProjectsDefaultDirPath { get; }

        /// <summary> Выбранный в обозревателе объект. </summary>
        IExplorerItem ExplorerSelectedItem { get; set; }
    }
}
