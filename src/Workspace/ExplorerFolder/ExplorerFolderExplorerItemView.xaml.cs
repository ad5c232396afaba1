using System.Windows.Controls;

namespace Dalmemex.OPC.Configurator.Workspace.ExplorerFolder
{
    /// <summary>
    /// Элемент дерева обозревателя: имя и контекстное меню.
    /// </summary>
    public partial class ExplorerFolderExplorerItemView : UserControl
    {
        public ExplorerFolderExplorerItemView()
        {
            InitializeComponent();
        }
    }
}
