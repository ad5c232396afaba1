using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using NLog;
using Caliburn.Micro;
using System.Windows;

using Dalmemex.Common;
using Dalmemex.Common.Log;
using Dalmemex.Common.Res;
using Dalmemex.Common.Wpf;
using Dalmemex.OPC.Configurator.Contracts;
using Dalmemex.OPC.Configurator.Core;

namespace Dalmemex.OPC.Configurator.Workspace
{
    /// <summary>
    /// WorkspaceViewModel - рабочее окно программы.
    /// Не является самостоятельной ViewModel. Загружается в ShellViewModel как контент.
    /// </summary>
    internal class WorkspaceViewModel : ValidationViewModelBase, IShell
    {
        #region Class Variables

        /// <summary>
        /// Доступ к сообщениям лога.
        /// </summary>
        private readonly MemoryEventTarget logTarget = new MemoryEventTarget();

        /// <summary>
        /// Правило журнала, направляющее сообщения в logTarget.
        /// </summary>
        private readonly NLog.Config.LoggingRule logRule;

        /// <summary>
        /// Логгер
        /// </summary>
        private Logger logger;

        protected readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Заголовок окна.
        /// </summary>
        private readonly string windowTitle = ResManager.Instance.GetResourceString("ShellView_Title", CultureManager.Instance.UICulture);

        #endregion //Class Variables

        #region Properties

        #region General Properties

        /// <summary>
        /// Заголовок окна.
        /// </summary>
        public string Title
        {
            get { return title; }
            set { SetField(ref title, value, "Title"); }
        }
        private string title = "";

        /// <summary>
        /// Путь к папке с приложением.
        /// </summary>
        public string ApplicationPath
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        /// <summary>
        /// Путь к папке по умолчанию для сохранения нового проекта.
        /// </summary>
        public string ProjectsDefaultDirPath
        {
            // BaseDirectory ends with a path separator, so plain concatenation works. For example,
            // "C:\App\" becomes "C:\App\Projects".
            get { return ApplicationPath + "Projects"; }
        }

        /// <summary>
        /// Режим
        /// </summary>
        public ConfiguratorMode ConfiguratorMode
        {
            get { return configuratorMode; }
            set
            {
                SetField(ref configuratorMode, value, "ConfiguratorMode");
            }
        }
        private ConfiguratorMode configuratorMode;

        /// <summary>
        /// Выбранный во вью экспорера объект.
        /// </summary>
        public IExplorerItem ExplorerSelectedItem
        {
            get { return explorerSelectedItem; }
            set
            {
                //если свойствуу передают null...
                if (value == null)
                {
                    // ... и если установлено значение, отличающееся от текущего ...
                    if (SetField(ref explorerSelectedItem, null, "ExplorerSelectedItem"))
                    {
                        // ... снять выделение со всех объектов.
                        DeselectItem(ExplorerItems);
                    }
                    return;
                }

                // если выбранный объект не выделен ...
                if (!value.IsSelected)
                {
                    // ... и если установлено значение, отличающееся от текущего ...
                    if (SetField(ref explorerSelectedItem, null, "ExplorerSelectedItem"))
                    {
                        // ... снять выделение со всех объектов.
                        DeselectItem(ExplorerItems);
                    }
                }
                // если он все-таки выделен.
                else if (value.IsSelected)
                {
                    // When the item changes here, the other tree items are not deselected. Keeping
                    // a single selection relies on the tree view itself.
                    SetField(ref explorerSelectedItem, value, "ExplorerSelectedItem");
                }
            }
        }
        private IExplorerItem explorerSelectedItem;

        /// <summary>
        /// Показывать ли WaitPanel
        /// </summary>
        public bool IsWaiting
        {
            get { return isWaiting; }
            set
            {
                SetField(ref isWaiting, value, "IsWaiting");
            }
        }
        private bool isWaiting;

        /// <summary>
        /// Сообщение ожидания (WaitPanel)
        /// </summary>
        public string WaitingMessage
        {
            get { return waitingMessage; }
            set
            {
                SetField(ref waitingMessage, value, "WaitingMessage");
            }
        }
        private string waitingMessage = "";

        public int RequestCount
        {
            get { return requestCount; }
            set
            {
                SetField(ref requestCount, value, "RequestCount");
            }
        }
        private int requestCount = 0;

        /// <summary>
        /// Текущий проект. Может быть загружен или создан.
        /// </summary>
        public IProject Project
        {
            get { return project; }
            private set
            {
                // Подгружать имя в Workspace нужно только когда свойству установили новое значение.
                if (SetField(ref project, value, "Project"))
                {
                    // If the property has a value ...
                    if (project != null)
                    {
                        // For example, a project named "Line1" gives "Line1 - " followed by the
                        // localized window title.
                        Title = project.Name + " - " + windowTitle;
                    }
                    else
                    {
                        Title = windowTitle;
                    }
                    NotifyOfPropertyChange(() => CanSaveProjectCmd);
                    NotifyOfPropertyChange(() => CanCloseProjectCmd);
                    NotifyOfPropertyChange(() => CanBuild);
                }
            }
        }
        private IProject project;

        #endregion //General Properties

        #region   Log Properties

        public ObservableCollection<LogEventInfo> LogCollection { get; set; } = new ObservableCollection<LogEventInfo>();

        #endregion //Log Properties

        #region Comment

        public string OutputText
        {
            get { return outputText; }
            private set
            {
                SetField(ref outputText, value, "OutputText");
            }
        }
        private string outputText = String.Empty;

        #endregion //Comment

        #region Project

        public bool CanSaveProjectCmd { get { return (Project != null); } }

        public bool CanCloseProjectCmd { get { return (Project != null); } }

        public bool CanBuild { get { return Project != null; } }

        #endregion //Project

        #region Editor Properties

        /// <summary>
        /// Можно ли редактировать элементы проекта/программы.
        /// </summary>
        public bool Editable
        {
            get { return editable; }
            set
            {
                SetField(ref editable, value, "Editable");
            }
        }
        private bool editable = false;

        #endregion //Editor Properties

        #region Workspace Settings Properties

        public RecentFiles AppRecentFiles { get; private set; }

        /// <summary>
        /// Сведения о рабочем пространстве.
        /// </summary>
        public WorkspaceInfo WorkspaceInfo
        {
            get { return workspaceInfo; }
            set
            {
                SetField(ref workspaceInfo, value, "WorkspaceInfo");
            }
        }
        private WorkspaceInfo workspaceInfo;

        #endregion //Workspace Settings Properties

        #region Explorer Properties

        /// <summary>
        /// Коллекция дочерних элементов для вью эксплорера/дерева проекта.
        /// При добавлении элементы отображаются эксплорере/дереве проекта.
        /// </summary>
        public ObservableCollection<IExplorerItem> ExplorerItems { get; set; } = new ObservableCollection<IExplorerItem>();

        #endregion //Explorer Properties

        #endregion //Properties

        #region Constructors

        public WorkspaceViewModel()
        {
            // Create projects directory if it does not exist.
            if (Directory.Exists(ProjectsDefaultDirPath) == false)
            {
                Directory.CreateDirectory(ProjectsDefaultDirPath);
            }

            eventAggregator = Core.ShellBootstrapper.Container.GetInstance<IEventAggregator>();

            // Инициализация WorkspaceInfo.
            this.WorkspaceInfo = new WorkspaceInfo();
            // The recent files list is restored from user settings saved by SaveRecentFileList.
            AppRecentFiles = new RecentFiles(Properties.Workspace.Default.RecentFileList);

            // Инициализация логгера.
            logger = Core.ShellBootstrapper.Logger;

            // Инициализация ловца сообщений лога.
            NLog.LogManager.Configuration.LoggingRules.Add(
                logRule = new NLog.Config.LoggingRule(
                    "*",
                    NLog.LogLevel.Info,
                    logTarget));
            // The handler is attached before the loggers are reconfigured, so no message routed to
            // logTarget is missed.
            logTarget.EventReceived += LogTarget_EventReceived;
            // Loggers created before this point cache their targets. This call makes them pick up
            // the rule just added. Without it, their messages would not reach logTarget.
            NLog.LogManager.ReconfigExistingLoggers();

            Title = windowTitle;

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Errors during cleanup are swallowed, so base.Dispose still runs even if
                    // unsubscribing or disposing the project throws. The log rule and handler go
                    // first, so the global log configuration keeps nothing of this instance.
                    logTarget.EventReceived -= LogTarget_EventReceived;
                    NLog.LogManager.Configuration.LoggingRules.Remove(logRule);
                    NLog.LogManager.ReconfigExistingLoggers();
                    eventAggregator.Unsubscribe(this);
                    // Dispose дочерние объекты.
                    ClearWorkspace();
                    // Dispose объекты журнала.
                    logTarget.Dispose();
                }
                catch { }
            }
            base.Dispose(disposing);
        }

        #endregion //Constructors

        #region Log Management

        /// <summary>
        /// Реагирование на событие формирования журнала.
        /// </summary>
        /// <param name="obj"></param>
        private void LogTarget_EventReceived(LogEventInfo obj)
        {
            ThrowIf.Argument.IsNull(obj, "obj");
            // NLog can raise the event on any thread. The UI is bound to this
            // ObservableCollection, so changes to it are marshalled to the dispatcher thread.
            // Invoke blocks the logging thread until the UI thread has applied the change.
            App.Current.Dispatcher.Invoke(
                new System.Action(() =>
                {
                    // The list keeps at most 10000 entries. When it is full, the oldest entry is
                    // dropped before the new one is added, so it works as a sliding window of the
                    // latest messages.
                    if (LogCollection.Count >= 10000)
                    {
                        LogCollection.RemoveAt(0);
                    }
                    LogCollection.Add(obj);
                }));
        }

        #endregion //Log Management

        #region Workspace Settings Management

        /// <summary>
        /// Сохраняет настройки рабочего пространства.
        /// </summary>
        private void SaveWorkspaceSettings()
        {
            Dalmemex.OPC.Configurator.Properties.Workspace.Default.Save();
        }

        /// <summary>
        /// Изменяет значение свойства ExplorerPanelVisibility на противоположное.
        /// </summary> 
        public void ChangeExplorerPanelVisibility()
        {
            workspaceInfo.ExplorerPanelVisibility = !workspaceInfo.ExplorerPanelVisibility;
        }

        /// <summary>
        /// Изменяет значение свойства LogPanelVisibility на противоположное.
        /// </summary>
        public void ChangeLogPanelVisibility()
        {
            workspaceInfo.LogPanelVisibility = !workspaceInfo.LogPanelVisibility;
        }

        /// <summary>
        /// Изменяет значение свойства ContextPanelVisibility на противоположное.
        /// </summary> 
        public void ChangeContextPanelVisibility()
        {
            workspaceInfo.ContextPanelVisibility = !workspaceInfo.ContextPanelVisibility;
        }

        #endregion //Workspace Settings Management

        #region Explorer Management

        private IExplorerItem FindSelectedItem(IList<IExplorerItem> items)
        {
            foreach (IExplorerItem item in items)
            {
                // The search is depth-first in tree order. The first selected item found is
                // returned, and null means nothing is selected.
                if (item.IsSelected) return item;
                else if (item is IExplorerFolder)
                {
                    IExplorerItem result = FindSelectedItem((item as IExplorerFolder).ChildItems);
                    if (result != null) return result;
                }
            }
            return null;
        }

        private void DeselectItem(IList<IExplorerItem> items)
        {
            foreach (IExplorerItem item in items)
            {
                // Every item is cleared, and folders are walked recursively so nested children are
                // cleared too.
                item.IsSelected = false;
                if (item is IExplorerFolder)
                {
                    DeselectItem((item as IExplorerFolder).ChildItems);
                }
            }
        }

        #endregion //Explorer Management

        #region Model Management

        /// <summary>
        /// Возвращает Workspace в первоначальное состояние.
        /// </summary>
        private void ClearWorkspace()
        {
            // The order matters. The selection and the tree are cleared while the project still
            // exists, then the project is disposed. Setting Project to null restores the plain
            // window title.
            ConfiguratorMode = ConfiguratorMode.StartPage;
            ExplorerSelectedItem = null;
            ExplorerItems.Clear();
            // It is safe to call this repeatedly. When no project is loaded, only the mode,
            // selection and tree are reset.
            if (Project != null)
            {
                Project.Dispose();
                Project = null;
            }
        }

        /// <summary>
        /// Сохраняет список последних открытых файлов проекта.
        /// </summary>
        private void SaveRecentFileList()
        {
            Dalmemex.OPC.Configurator.Properties.Workspace.Default.RecentFileList = AppRecentFiles.GetRecentFileList();
            Dalmemex.OPC.Configurator.Properties.Workspace.Default.Save();
        }

        /// <summary>
        /// Подготавливает рабочее пространство к работе.
        /// </summary>
        private void PrepareWorkspace()
        {
            // Если успешно открыт проект ...
            if (ConfiguratorMode == ConfiguratorMode.Design)
            {
                // Only a project that is also an IExplorerFolder is shown in the tree and recorded
                // in the recent files list. Any other project stays loaded but is not visible
                // there.
                if ((Project != null) && (Project is IExplorerFolder))
                {
                    // ... добавить проект на вью эксплорера/дерева проекта ...
                    ExplorerItems.Add(Project as IExplorerFolder);

                    // The recent list is updated and written to user settings right away, so it
                    // survives a crash before a normal shutdown.
                    AppRecentFiles.AddRecentFile(Project.ProjectFilePath);
                    SaveRecentFileList();
                }
            }
        }

        #endregion //Model Management

        #region Project Management

        /// <summary>
        /// Создает новый проект.
        /// </summary>
        public void CreateNewProjectCmd()
        {
            // Если projectdesigner в режиме дизайна ...
            if (ConfiguratorMode == ConfiguratorMode.Design)
            {
                // ... и если есть проект ....
                if (Project != null)
                {
                    // ... предупредить пользователя ...
                    MessageBoxResult msgResult = MessageBox.Show(
                                "Все несохраненные данные будут потеряны. Хотите продолжить?",
                                "Предупреждение",
                                MessageBoxButton.YesNo);
                    // ... и если пользователь отказался даьше работать ...
                    if (msgResult != MessageBoxResult.Yes)
                    {
                        //  ...прервать выполнение процедуры.
                        return;
                    }
                }
            }

            // Очистить Workspace от предыдущей сессии программы.
            ClearWorkspace();

            // Показать окно создания нового проекта.
            NewProjectViewModel dialogViewModel = new NewProjectViewModel();
            dynamic settings = new ExpandoObject();
            settings.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            settings.Title = "Создать новый проект";
            settings.Width = 700;
            settings.Height = 500;
            settings.ResizeMode = ResizeMode.NoResize;
            var windowManager = Core.ShellBootstrapper.Container.GetInstance<IWindowManager>();
            // ShowDialog returns null or false when the window is closed without OK. Only an
            // explicit true continues.
            var ret = (bool?)windowManager.ShowDialog(dialogViewModel, settings: settings);

            // ... если пользователь закрыл окно не нажав ОК ...
            if (ret != true)
            {
                //  ...прервать выполнение процедуры.
                return;
            }

            // Установить новый проект в качестве загруженного...
            Project = dialogViewModel.Project;
            // ... и сохранить его.
            Project.Save();

            // Установить DESIGN режим работы программы.
            ConfiguratorMode = ConfiguratorMode.Design;

            // Подготовить Workspace к работе.
            PrepareWorkspace();

        }

        /// <summary>
        /// Сохраняет Project или Module файлы для текущего модуля/проекта.
        /// </summary>
        public void SaveProjectCmd()
        {
            if (Project != null)
            {
                try
                {
                    Project.Save();
                }
                catch (Exception ex)
                {
                    // Save errors are only logged to the log panel. They are not rethrown and no
                    // dialog is shown.
                    logger.Error(ex, "Произошла ошибка при сохранении проекта");
                }
            }
        }

        /// <summary>
        /// Открывает проект.
        /// </summary>
        public void OpenProjectCmd()
        {
            // Если projectdesigner в режиме дизайна ...
            if (ConfiguratorMode == ConfiguratorMode.Design)
            {
                // ... и если есть проект ....
                if (Project != null)
                {
                    // ... предупредить пользователя ...
                    MessageBoxResult msgResult = MessageBox.Show(
                                "Все несохраненные данные будут потеряны. Хотите продолжить?",
                                "Предупреждение",
                                MessageBoxButton.YesNo);
                    // ... и если пользователь отказался дать открыть файл ...
                    if (msgResult != MessageBoxResult.Yes)
                    {
                        //  ...прервать выполнение процедуры.
                        return;
                    }
                }
            }

            // Очистить Workspace от предыдущей сессии программы.
            ClearWorkspace();

            // Настроить и вызвать OpenFileDialog.
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Cfg project files (*.cfgproj)|*.cfgproj";

            if (openFileDialog.ShowDialog() == true)
            {
                // Если выбрали файл, открыть его.
                OpenProject(openFileDialog.FileName);
            }

        }

        /// <summary>
        /// Открывает проект
        /// </summary>
        /// <param name="path">Path of file to open.</param>
        private void OpenProject(String path)
        {
            // The workspace is cleared here as well, because the recent-files command calls this
            // method without clearing first.
            ClearWorkspace();
            try
            {
                // The static Load builds the project object from the file, and the instance Load
                // then reads its contents. Both must succeed before Design mode is entered.
                Project = ProjectBaseViewModel.Load(path);
                Project.Load();
                ConfiguratorMode = ConfiguratorMode.Design;
                PrepareWorkspace();
            }
            catch (Exception ex)
            {
                // Open errors only go to the log. The workspace is reset, so a half-loaded project
                // is not left set; PrepareWorkspace has not added anything to the tree.
                ClearWorkspace();
                logger.Error(ex, "Произошла ошибка при открытии проекта");
            }
        }

        public void CloseProjectCmd()
        {
            ClearWorkspace();
        }

        public void ImportProjectCmd()
        {
            // Если projectdesigner в режиме дизайна
            if (ConfiguratorMode == ConfiguratorMode.Design)
            {
                // и если есть проект ....
                if (Project != null)
                {
                    // ... предупредить пользователя ...
                    MessageBoxResult msgResult = MessageBox.Show(
                                "Все несохраненные данные будут потеряны. Хотите продолжить?",
                                "Предупреждение",
                                MessageBoxButton.YesNo);
                    // ... и если пользователь отказался дать открыть файл ...
                    if (msgResult != MessageBoxResult.Yes)
                    {
                        //  ...прервать выполнение процедуры.
                        return;
                    }
                }
            }

            // Очистить Workspace от предыдущей сессии программы.
            ClearWorkspace();

            // Показать окно импорта проекта.
            ImportProjectViewModel dialogViewModel = new ImportProjectViewModel();
            dynamic settings = new ExpandoObject();
            settings.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            settings.Title = "Импорт из файла конфигурации предыдущей версии OPC-сервера";
            settings.Width = 700;
            settings.Height = 300;
            settings.ResizeMode = ResizeMode.NoResize;
            var windowManager = Core.ShellBootstrapper.Container.GetInstance<IWindowManager>();
            var ret = (bool?)windowManager.ShowDialog(dialogViewModel, settings: settings);

            // ... если пользователь закрыл окно не нажав ОК ...
            if (ret != true)
            {
                //  ...прервать выполнение процедуры.
                return;
            }

            try
            {
                Project = dialogViewModel.Project;
                Project.Import(dialogViewModel.OPC1Project);
                // The project directory is created before Save, so saving can write into it.
                // CreateDirectory does nothing if the directory already exists.
                System.IO.Directory.CreateDirectory(Project.ProjectDirectory);
                Project.Save();
                // Установить DESIGN режим работы программы.
                ConfiguratorMode = ConfiguratorMode.Design;
                // Подготовить Workspace к работе.
                PrepareWorkspace();
            }
            catch (Exception ex)
            {
                // After a failed import the workspace is reset, so a partly imported project is
                // not left loaded.
                ClearWorkspace();
                // The full exception text, including the stack trace, is shown to the user.
                MessageBox.Show(String.Format("Ошибка импорта. {0}", ex.ToString()), "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Objects that are not IExplorerItem, including null, are ignored, and the current
        /// selection stays as it is.
        /// </summary>
        public void SetSelectedItem(object obj)
        {
            if (obj is IExplorerItem explorerItem)
            {
                ExplorerSelectedItem = explorerItem;
            }
        }

        public void Build()
        {
            try
            {
                Project.Build();
            }
            catch (Exception ex)
            {
                // Build errors are logged at Warn level and are not shown in a dialog.
                logger.Warn(ex);
            }
        }

        #endregion //Project Management

        #region Log Management

        /// <summary>
        /// Очищает коллекцию сообщений лога.
        /// </summary>
        public void ClearLogCmd()
        {
            LogCollection.Clear();
        }

        /// <summary>
        /// Очищает текст вывода.
        /// </summary>
        public void ClearOutputCmd()
        {
            OutputText = "";
        }

        #endregion //Log Management

        #region Application Commands

        /// <summary>
        /// Показать окно сведений о программе.
        /// </summary>
        public void ShowAboutViewCmd()
        {
            AboutViewModel dialogViewModel = new AboutViewModel();
            dynamic settings = new ExpandoObject();
            settings.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            settings.Title = "О программе";
            settings.ResizeMode = ResizeMode.NoResize;
            var windowManager = Core.ShellBootstrapper.Container.GetInstance<IWindowManager>();
            windowManager.ShowDialog(dialogViewModel, settings: settings);
        }

        /// <summary>
        /// Закрытие приложения.
        /// </summary>
        public void CloseAppCmd()
        {
            Application.Current.Shutdown();
        }

        public void RegExeServerCmd()
        {
            string path = ApplicationPath + "Install-as-exe.bat";
            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.UseShellExecute = true;
            processInfo.CreateNoWindow = true; 
            processInfo.FileName = "cmd.exe";
            processInfo.Verb = "runas";
            // The batch path is quoted so that an application folder with spaces still works. With
            // /C, cmd exits when the batch file finishes.
            processInfo.Arguments = "/C \"" + path + "\"";
            try
            {
                using (Process registrationProcess = new Process())
                {
                    registrationProcess.StartInfo = processInfo;
                    registrationProcess.Start();
                    // This waits for the batch file to finish on the calling thread, so the
                    // window does not respond until it ends. The message then reports only that
                    // the process started and exited without an exception.
                    registrationProcess.WaitForExit();
                }
                MessageBox.Show("Служба установлена");
            }
            catch (Exception)
            {
                MessageBox.Show("Не удалось установить службу");
            }
        }

        public void UnregExeServerCmd()
        {
            string path = ApplicationPath + "Uninstall.bat";
            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.UseShellExecute = true;
            processInfo.CreateNoWindow = true;
            processInfo.FileName = "cmd.exe";
            processInfo.Verb = "runas";
            processInfo.Arguments = "/C \"" + path + "\"";
            try
            {
                using (Process registrationProcess = new Process())
                {
                    registrationProcess.StartInfo = processInfo;
                    registrationProcess.Start();
                    // Same as installation: the wait blocks the calling thread until the uninstall
                    // batch file finishes.
                    registrationProcess.WaitForExit();
                }
                MessageBox.Show("Служба удалена");
            }
            catch (Exception)
            {
                MessageBox.Show("Не удалось удалить службу");
            }
        }

        public void ShowOptionsViewCmd()
        {

        }

        #endregion //Application Commands

        #region Recent Files Commands

        RelayCommand recentFileChooseCmd;
        public RelayCommand RecentFileChooseCmd
        {
            get
            {
                // The command is created once on first access and reused afterwards.
                if (recentFileChooseCmd == null)
                {
                    recentFileChooseCmd = new RelayCommand(RecentFileChooseCmdExecute);
                }
                return recentFileChooseCmd;
            }
            private set { recentFileChooseCmd = value; }
        }
        protected void RecentFileChooseCmdExecute(object obj)
        {
            // Parameters that are not strings, including null, are ignored.
            if (obj is String == false)
            {
                return;
            }

            String path = (obj as String);

            // A path whose file no longer exists is silently ignored and stays in the recent list.
            if (File.Exists(path) == false)
            {
                return;
            }

            // Если projectdesigner в режиме дизайна ...
            if (ConfiguratorMode == ConfiguratorMode.Design)
            {
                // ... и если есть проект ....
                if (Project != null)
                {
                    // ... предупредить пользователя ...
                    MessageBoxResult msgResult = MessageBox.Show(
                                "Все несохраненные данные будут потеряны. Хотите продолжить?",
                                "Предупреждение",
                                MessageBoxButton.YesNo);
                    // ... и если пользователь отказался дать открыть файл ...
                    if (msgResult != MessageBoxResult.Yes)
                    {
                        //  ...прервать выполнение процедуры.
                        return;
                    }
                }
            }

            // Here the workspace is not cleared before the question is asked. Answering No keeps
            // the current project intact.
            OpenProject(path);

        }

        #endregion //Recent Files Commands
    }
}
