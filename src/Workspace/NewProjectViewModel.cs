/*
 * View model for the new-project dialog. It lists the registered project types, preselects the
 * first one and takes the default directory from the shell. Each real change to the name,
 * directory or type re-announces the CanCreateProject guard. CreateProject resolves a project of
 * the chosen type, places it in a subfolder named after the project and creates that folder on
 * disk.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;

using Caliburn.Micro;
using Dalmemex.Common.Wpf;

using Dalmemex.OPC.Configurator.Core;
using Dalmemex.OPC.Configurator.Contracts;

namespace Dalmemex.OPC.Configurator.Workspace
{
    internal sealed class NewProjectViewModel : ValidationViewModelBase
    {
        #region Fields

        private string projectName = "Новый проект";
		private string projectPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		private ProjectType selectedProjectType;

        #endregion Fields

        /// <summary> Выбранный проект из списка доступных. </summary>
        public IProject Project { get; private set; }

        /// <summary> Свойство "Имя проекта". </summary>
        public string ProjectName
        {
            get { return this.projectName; }
            set {

				if (this.SetField<string>(ref this.projectName, value, "ProjectName"))
				{
					NotifyOfPropertyChange(() => CanCreateProject);
				}
			}
        }

		/// <summary> Свойство "Расположение проекта". </summary>
        public string ProjectDirectory
        {
            get { return this.projectPath; }
            set 
            {
				if (this.SetField<string>(ref this.projectPath, value, "ProjectDirectory"))
				{
					NotifyOfPropertyChange(() => CanCreateProject);
				}
            }
        }

		/// <summary> Список доступных типов создоваемых проектов. </summary>
		public List<ProjectType> ProjectTypeList
		{
			get { return ProjectBaseViewModel.AvailableProjectTypeList; }
		}

		/// <summary> Возвращает или устанавливает возможность пользователям выбирать элемент указанного типа. </summary>
		public ProjectType SelectedProjectType
		{
			get { return this.selectedProjectType; }
			set
			{
				if (this.SetField<ProjectType>(ref this.selectedProjectType, value, "SelectedProjectType"))
				{
					NotifyOfPropertyChange(() => CanCreateProject);
				}
			}
		}

		/// <summary> Конструктор класса NewProjectViewModel. </summary>
        /// Инициализируем значения базовых свойств.
        public NewProjectViewModel() : base()
        {
			// With no registered types, nothing is selected and CanCreateProject stays false until
			// a type is chosen.
			if (this.ProjectTypeList != null && this.ProjectTypeList.Count >= 1)
			{
				this.SelectedProjectType = this.ProjectTypeList[0];
			}

			var shell = ShellBootstrapper.Container.GetInstance<IShell>();
			this.ProjectDirectory = shell.ProjectsDefaultDirPath;
		}

		/// <summary>
		/// The folder dialog hides the new-folder button, so only existing folders can be picked. A
		/// cancelled dialog leaves the directory unchanged.
		/// </summary>
		public void BrowsePath()
		{
			System.Windows.Forms.FolderBrowserDialog folder = new System.Windows.Forms.FolderBrowserDialog()
			{
				Description = "Выберите расположение проекта",
				ShowNewFolderButton = false
			};

			if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				ProjectDirectory = folder.SelectedPath;
		}

		public void CreateProject()
		{
            // The selected type's GUID is the key under which RegisterProjectType registered its
            // class, so each call yields a new project instance.
            Project = ShellBootstrapper.Container.GetInstance<IProject>(SelectedProjectType.GUID);   
			Project.Name = ProjectName;
			Project.ProjectDirectory = ProjectDirectory + "\\" + Project.Name;
			// Directory.CreateDirectory also creates any missing parent folders and does nothing
			// if the folder already exists.
			Directory.CreateDirectory(Project.ProjectDirectory);
		}

		public bool CanCreateProject
		{
			get
			{
                // All three inputs are required: a selected type, and a name and directory that
                // are not empty or whitespace.
                if (SelectedProjectType != null &&
                    !string.IsNullOrWhiteSpace(ProjectName) &&
                    !string.IsNullOrWhiteSpace(ProjectDirectory))
                    return true;
                else return false;
			}
		}
    }
}
