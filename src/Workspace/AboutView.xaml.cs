using System.Windows.Controls;

namespace Dalmemex.OPC.Configurator.Workspace
{
    /// <summary>
    /// Окно сведений о программе.
    /// </summary>
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
