/*
 * View model for importing a project from a first-version OPC server configuration file. The user
 * enters a project name, optionally changes the directory and picks an .ini file. Whenever one of
 * those inputs really changes, the CanImportProject guard is re-announced. ImportProject then
 * resolves a project of the first registered type and names and places it.
 */
using System;
using System.Windows;

using Caliburn.Micro;
using Dalmemex.Common.Wpf;
using Microsoft.Win32;


using Dalmemex.OPC.Configurator.Core;
using Dalmemex.OPC.Configurator.Contracts;

namespace Dalmemex.OPC.Configurator.Workspace
{
	internal sealed class ImportProjectViewModel : ValidationViewModelBase
	{
        private string projectName = "Новый проект";
		private string projectPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		private string opc1Project = "";

		/// <summary> Выбранный проект из списка доступных. </summary>
        public IProject Project { get; private set; }

        /// <summary> Свойство "Имя проекта". </summary>
        public string ProjectName
		{
			get { return this.projectName; }
			set
			{
				// SetField returns true only when the value actually changed, so the guard is
				// re-announced only then and the Caliburn.Micro import action enables or disables
				// accordingly.
				if (this.SetField<string>(ref this.projectName, value, "ProjectName"))
				{
                    NotifyOfPropertyChange(() => CanImportProject);
				}
			}
		}

		/// <summary> Свойство "Расположение проекта". </summary>
        public string ProjectDirectory
		{
			get { return this.projectPath; }
			set {if (this.SetField<string>(ref this.projectPath, value, "ProjectDirectory")) 
				{
					NotifyOfPropertyChange(() => CanImportProject);
				}
			}
		}

		/// <summary> Путь к файлу проекта OPC-сервера 1-ой версии. </summary>
		public string OPC1Project
		{
			get { return this.opc1Project; }
			set {if (this.SetField<string>(ref this.opc1Project, value, "OPC1Project")) 
				{
					NotifyOfPropertyChange(() => CanImportProject);
				}
			}
		}

		/// <summary> Разрешение импортировать проект. </summary>
		public bool CanImportProject
		{
			get
			{
				// The directory is not checked here, unlike the new-project dialog. Both the name
				// and the selected .ini path must contain non-whitespace text.
				if (!string.IsNullOrWhiteSpace(this.ProjectName) && !string.IsNullOrWhiteSpace(this.OPC1Project))
					return true;
				return false;
			}
		}

		/// <summary> Конструктор класса ImportProjectViewModel. </summary>
		public ImportProjectViewModel() : base()
		{
			// The shell's default projects folder replaces the Personal-folder initial value, so
			// the container must already hold an IShell.
			var shell = ShellBootstrapper.Container.GetInstance<IShell>();
            this.ProjectDirectory = shell.ProjectsDefaultDirPath;
        }

		/// <summary>
		/// Выбор файла конфигурации предыдущей версии OPC-сервера.
		/// </summary>
        public void BrowsePath()
		{
			OpenFileDialog fileDialog = new OpenFileDialog { Filter = "Файл конфигурации предыдущей версии OPC-сервера (*.ini)|*.ini" };
			if (fileDialog.ShowDialog() == true)
			{
				this.OPC1Project = fileDialog.FileName;
            }

        }

		/// <summary>
		/// Создание проекта.
		/// </summary>
		public void ImportProject()
		{
            // There must be at least one registered project type. The project is resolved by that
            // type's GUID, and its directory is the chosen directory plus the name, e.g.
            // "C:\Projects" and "Новый проект" give "C:\Projects\Новый проект".
            ProjectType type = ProjectBaseViewModel.AvailableProjectTypeList[0];
            Project = ShellBootstrapper.Container.GetInstance<IProject>(type.GUID);
			Project.Name = this.ProjectName;
			Project.ProjectDirectory = this.ProjectDirectory + "\\" + Project.Name;

		}

	}
}
