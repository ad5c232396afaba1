/*
 * Code-behind of the main window. Every menu and button click becomes one call on the
 * WorkspaceViewModel held as DataContext, and the explorer tree's selection is passed to that
 * model through a call queued on the dispatcher. At startup DataContext is set to the IShell from
 * the container, so the handlers need that object to be a WorkspaceViewModel.
 */
using System;
using System.Windows;

namespace Dalmemex.OPC.Configurator.Workspace
{
    /// <summary>
    /// Главное окно. Команды меню и кнопок вызывают методы WorkspaceViewModel.
    /// </summary>
    public partial class WorkspaceView : Window
    {
        public WorkspaceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cast on each call; if IShell resolves to another type, the first handler to run throws.
        /// </summary>
        private WorkspaceViewModel Shell
        {
            get { return (WorkspaceViewModel)DataContext; }
        }

        /// <summary>
        /// The lambda captures e.NewValue, so the queued call passes the item that was selected
        /// when this event fired, even if the selection has changed again by then.
        /// </summary>
        private void ExplorerTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // IsSelected элемента доходит до модели после этого события, поэтому выбор передаётся следом.
            Dispatcher.BeginInvoke(new Action(() => Shell.SetSelectedItem(e.NewValue)));
        }

        private void CreateNewProject_Click(object sender, RoutedEventArgs e) { Shell.CreateNewProjectCmd(); }

        private void OpenProject_Click(object sender, RoutedEventArgs e) { Shell.OpenProjectCmd(); }

        private void ImportProject_Click(object sender, RoutedEventArgs e) { Shell.ImportProjectCmd(); }

        private void SaveProject_Click(object sender, RoutedEventArgs e) { Shell.SaveProjectCmd(); }

        private void CloseProject_Click(object sender, RoutedEventArgs e) { Shell.CloseProjectCmd(); }

        /// <summary>
        /// The only handler here that calls a model method without the Cmd suffix.
        /// </summary>
        private void Build_Click(object sender, RoutedEventArgs e) { Shell.Build(); }

        private void ChangeExplorerPanelVisibility_Click(object sender, RoutedEventArgs e) { Shell.ChangeExplorerPanelVisibility(); }

        private void ChangeLogPanelVisibility_Click(object sender, RoutedEventArgs e) { Shell.ChangeLogPanelVisibility(); }

        private void ChangeContextPanelVisibility_Click(object sender, RoutedEventArgs e) { Shell.ChangeContextPanelVisibility(); }

        private void RegExeServer_Click(object sender, RoutedEventArgs e) { Shell.RegExeServerCmd(); }

        private void UnregExeServer_Click(object sender, RoutedEventArgs e) { Shell.UnregExeServerCmd(); }

        private void ShowAboutView_Click(object sender, RoutedEventArgs e) { Shell.ShowAboutViewCmd(); }

        private void CloseApp_Click(object sender, RoutedEventArgs e) { Shell.CloseAppCmd(); }

        /// <summary>
        /// Output and log have separate clear commands, each clearing only its own panel's contents
        /// in the model.
        /// </summary>
        private void ClearOutput_Click(object sender, RoutedEventArgs e) { Shell.ClearOutputCmd(); }

        private void ClearLog_Click(object sender, RoutedEventArgs e) { Shell.ClearLogCmd(); }
    }
}
