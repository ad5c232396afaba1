/*
 * Code-behind of the new-project dialog; the Browse and Create clicks call the NewProjectViewModel
 * held as DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalmemex.OPC.Configurator.Workspace
{
    /// <summary>
    /// Окно создания нового проекта.
    /// </summary>
    public partial class NewProjectView : UserControl
    {
        public NewProjectView()
        {
            InitializeComponent();
        }

        private NewProjectViewModel ViewModel
        {
            get { return (NewProjectViewModel)DataContext; }
        }

        private void BrowsePath_Click(object sender, RoutedEventArgs e) { ViewModel.BrowsePath(); }

        private void CreateProject_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CreateProject();
            // DialogResult closes the dialog with true, but only after CreateProject returns
            // without throwing.
            Window.GetWindow(this).DialogResult = true;
        }
    }
}
