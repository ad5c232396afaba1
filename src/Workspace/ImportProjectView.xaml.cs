/*
 * Code-behind of the import dialog; the Browse and Import clicks call the ImportProjectViewModel
 * held as DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalmemex.OPC.Configurator.Workspace
{
    /// <summary>
    /// Окно импорта проекта из файла конфигурации предыдущей версии OPC-сервера.
    /// </summary>
    public partial class ImportProjectView : UserControl
    {
        public ImportProjectView()
        {
            InitializeComponent();
        }

        private ImportProjectViewModel ViewModel
        {
            get { return (ImportProjectViewModel)DataContext; }
        }

        private void BrowsePath_Click(object sender, RoutedEventArgs e) { ViewModel.BrowsePath(); }

        private void ImportProject_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ImportProject();
            // Setting DialogResult closes the host window and makes ShowDialog return true. This
            // line is reached only if ImportProject returns without throwing.
            Window.GetWindow(this).DialogResult = true;
        }
    }
}
