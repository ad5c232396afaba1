/*
 * One item of an explorer element's context menu: a fixed caption and the command it runs, both
 * set once in the constructor.
 */
using Dalmemex.Common.Wpf;

namespace Dalmemex.OPC.Configurator.Workspace
{
    /// <summary>
    /// Пункт контекстного меню элемента обозревателя.
    /// </summary>
    internal class ContextMenuVM
    {
        public string Header { get; }

        public RelayCommand Command { get; }

        public ContextMenuVM(string header, RelayCommand command)
        {
            Header = header;
            Command = command;
        }
    }
}
