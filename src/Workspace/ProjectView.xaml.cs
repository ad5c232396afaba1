/*
 * Code-behind of the project properties editor; it only loads its XAML and has no handlers.
 */
using System.Windows.Controls;

namespace Dalmemex.OPC.Configurator.Workspace
{
    /// <summary>
    /// Редактор свойств проекта.
    /// </summary>
    public partial class ProjectView : UserControl
    {
        public ProjectView()
        {
            InitializeComponent();
        }
    }
}
