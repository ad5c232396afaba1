/*
 * Code-behind of the OPC server settings editor; it only loads its XAML and has no handlers.
 */
using System.Windows.Controls;

namespace Dalmemex.OPC.Configurator.OPC
{
    /// <summary>
    /// Редактор настроек OPC-сервера.
    /// </summary>
    public partial class ServerView : UserControl
    {
        public ServerView()
        {
            InitializeComponent();
        }
    }
}
