using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dalmemex.OPC.Configurator.Workspace
{
    /// <summary>
    /// Элемент обозревателя проекта.
    /// </summary>
    internal interface IExplorerItem
    {
        string Name { get; }

        bool IsSelected { get; set; }

        /// <summary> Пункты контекстного меню элемента. </summary>
        List<ContextMenuVM> ConMenuCmdList { get; }
    }

    /// <summary>
    /// Элемент-папка обозревателя проекта.
    /// </summary>
    internal interface IExplorerFolder : IExplorerItem
    {
        ObservableCollection<IExplorerItem> ChildItems { get; }
    }
}
