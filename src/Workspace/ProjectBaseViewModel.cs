using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Text;

using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Common.Wpf;

using Dalmemex.OPC.Configurator.Core;
using Dalmemex.OPC.Configurator.Contracts;

namespace Dalmemex.OPC.Configurator.Workspace
{
	/// <summary>
	/// Base for every project type: holds the properties saved in the project file and acts as a
	/// folder in the tree.
	/// </summary>
	internal abstract class ProjectBaseViewModel : ValidationViewModelBase, IProject, IExplorerFolder
	{
		public abstract string GUID { get; }

        #region Properties

        /// <summary> Список типы проектов доступные для создания. </summary>
        public static List<ProjectType> AvailableProjectTypeList = new List<ProjectType>();

		/// <summary> Свойство "Имя". Именует файл проекта. </summary>
		private string name = "Project";
		/// <summary>
		/// The name also sets the file name: Name "Plant" in folder C:\P gives C:\P\Plant.cfgproj.
		/// </summary>
		public string Name { get { return this.name; } set { this.SetField<string>(ref this.name, value, "Name"); } }

		/// <summary> Выбрана. Указывает, выбран данный элемент или нет. </summary>
		private bool isSelected = false;
        public bool IsSelected { get { return isSelected; } set { this.SetField<bool>(ref isSelected, value, "IsSelected"); } }

		/// <summary> Открыт. Указывает открыт данный элемент или нет. </summary>
		private bool isExpanded = false;
        public bool IsExpanded { get { return isExpanded; } set { this.SetField<bool>(ref isExpanded, value, "IsExpanded"); } }

		/// <summary> Свойство "Краткое имя". Именует компанию автора проекта. </summary>
		private string company = string.Empty;
		public string Company { get { return this.company; } set { this.SetField<string>(ref this.company, value, "Company"); } }

		/// <summary> Свойство "Автор". Именует автора проекта. </summary>
		private string author = string.Empty;
		public string Author { get { return this.author; } set { this.SetField<string>(ref this.author, value, "Author"); } }

		/// <summary> Свойство "Дата создания" проекта. Хранит дату первоначального создания проекта. </summary>
		private DateTime createdDate = DateTime.MinValue;
		public DateTime CreatedDate { get { return this.createdDate; } protected set { this.SetField<DateTime>(ref this.createdDate, value, "CreatedDate"); } }

		/// <summary> Свойство "Дата последнего изменения". Хранит дату последнего изменения проекта. </summary>
		private DateTime changeDate = DateTime.MinValue;
		public DateTime ChangeDate { get { return this.changeDate; } protected set { this.SetField<DateTime>(ref this.changeDate, value, "ChangeDate"); } }

		/// <summary> Свойство "Комментарий" содержит произвольную текстовую информацию о проекте. </summary>
		private string comment = string.Empty;
		public string Comment { get { return this.comment; } set { this.SetField<string>(ref this.comment, value, "Comment"); } }

		/// <summary> Путь к файлу проекта. </summary>
		private string path = string.Empty;

		/// <summary> Путь к файлу проекта. </summary>
		public string ProjectFilePath { get { return this.path; } protected set { this.SetField<string>(ref this.path, value, "ProjectFilePath"); } }

		/// <summary> Папка расположения файла проекта. </summary>
		private string directory = string.Empty;

		/// <summary> Папка расположения файла проекта. </summary>
		public string ProjectDirectory { get { return this.directory; } set { this.SetField<string>(ref this.directory, value, "ProjectDirectory"); } }

        /// <summary>
        /// Свойство "Дочернии элементы". - Список объектов пользовательского интерфейса, 
        /// привязанных к дочерним объектам обозреваетля решений.
        /// </summary>
        public ObservableCollection<IExplorerItem> ChildItems {get;private set;} = new ObservableCollection<IExplorerItem>();

		/// <summary>
		/// Получает или задает список пунктов контекстного меню для объекта.
		/// </summary>
		public List<ContextMenuVM> ConMenuCmdList{get; set;} = new List<ContextMenuVM>();

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Конструктор класса ProjectViewModel.
		/// Инициализируем значения базовых свойств.
		/// </summary>
        public ProjectBaseViewModel() : base()
		{
			// At this point the directory is still empty, so the path is "\Project.cfgproj";
			// SaveProject and LoadProject build it again.
			ProjectFilePath = ProjectDirectory + "\\" + Name + ".cfgproj";

			// Both dates start the same; SaveProject later moves ChangeDate forward.
			CreatedDate = DateTime.Now;
			ChangeDate = CreatedDate;

			IsExpanded = true;
        }
		#endregion Constructors

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

        /// <summary>
        /// Регистрация типа доступного проекта.
        /// </summary>
        public static void RegisterProjectType(ProjectType type)
        {
            // Adds the type to the list shown in the dialogs and registers it per request under
            // its GUID, so each lookup makes a new project.
            AvailableProjectTypeList.Add(type);
            ShellBootstrapper.Container.RegisterPerRequest(typeof(IProject), type.GUID, type.Type);
        }

        #region Methods

		/// <summary>
		/// Сохранение проекта в файл описания (*.cfgproj).
		/// </summary>
		public virtual void Save()
		{
			SaveProject();
		}

		/// <summary>
		/// Загрузка проекта из файла описания (*.cfgproj).
		/// </summary>
		public virtual void Load()
		{
			LoadProject();
		}

		#region Private Methods

		protected void SaveProject()
		{
			ProjectFilePath = ProjectDirectory + "\\" + Name + ".cfgproj";

			// First writes an empty Project root, overwriting any existing file, then reloads that
			// file to fill in the properties.
			XmlTextWriter xmlWriter = new XmlTextWriter(ProjectFilePath, Encoding.UTF8);
			xmlWriter.WriteStartDocument();
			xmlWriter.WriteStartElement("Project");
			xmlWriter.WriteEndElement();
			xmlWriter.Close();

			//Загружаем xml документ файла конфигурации и сохраняем.
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(ProjectFilePath);

			XmlNode nodeConfig = xmlDoc.CreateElement("Properties");
			xmlDoc.DocumentElement.AppendChild(nodeConfig);

			//Запись свойства Guid
			var guid = xmlDoc.CreateElement("Guid");
			guid.InnerText = this.GUID;
			nodeConfig.AppendChild(guid);

			//Запись свойства Name
			var name = xmlDoc.CreateElement("Name");
			name.InnerText = this.Name;
			nodeConfig.AppendChild(name);

			//Запись свойства Company
			var company = xmlDoc.CreateElement("Company");
			company.InnerText = this.Company;
			nodeConfig.AppendChild(company);

			//Запись свойства Author
			var author = xmlDoc.CreateElement("Author");
			author.InnerText = this.Author;
			nodeConfig.AppendChild(author);

			//Запись свойства CreatedDate
			var createdDate = xmlDoc.CreateElement("CreatedDate");
			// ToBinary keeps the DateTimeKind, and LoadProject reads the value back with
			// FromBinary.
			createdDate.InnerText = this.CreatedDate.ToBinary().ToString();
			nodeConfig.AppendChild(createdDate);

			//Запись свойства ChangeDate
			ChangeDate = DateTime.Now;
			var changeDate = xmlDoc.CreateElement("ChangeDate");
			changeDate.InnerText = this.ChangeDate.ToBinary().ToString();
			nodeConfig.AppendChild(changeDate);

			//Запись свойства Comment
			var comment = xmlDoc.CreateElement("Comment");
			comment.InnerText = this.Comment;
			nodeConfig.AppendChild(comment);

			xmlDoc.Save(ProjectFilePath);
		}

		/// <summary>
		/// Загрузка проекта из файла описания (*.cfgproj).
		/// </summary>
		/// <param name="projectFilePath">Путь к файлу схемы проекта.</param>
		public static IProject Load(string projectFilePath)
		{
			ThrowIf.Argument.IsNull(projectFilePath, "projectFilePath");

			//Загружаем xml документ файла схемы проекта
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, external entities and DTDs in the file are not fetched.
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(projectFilePath);

			// Guid and Name are read from the first child element of the root: Project/Properties
			// (SaveProject) or Config/Project (the OPC project's Save).
			foreach (XmlNode propertiesNode in xmlDoc.SelectNodes("/*/*[1]"))
			{
				for (int i = 0; i < propertiesNode.ChildNodes.Count; i++)
				{
					try
					{
						//Загрузка параметров.
						var project = ShellBootstrapper.Container.GetInstance<IProject>(propertiesNode["Guid"].InnerText);
						project.Name = propertiesNode["Name"].InnerText;
						// The project folder is the folder of the file, whatever the saved name
						// is.
						project.ProjectDirectory = Path.GetDirectoryName(projectFilePath);
						return project;
					}
					catch
					{
						throw;
					}
				}
			}
			return null;
		}

		protected void LoadProject()
		{
			// The path is built from the current Name, so Name must match the file name before
			// loading.
			ProjectFilePath = ProjectDirectory + "\\" + Name + ".cfgproj";

			//Загружаем xml документ файла схемы проекта
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(ProjectFilePath);

			foreach (XmlNode propertiesNode in xmlDoc.GetElementsByTagName("Project")[0].ChildNodes)
			{
				for (int i = 0; i < propertiesNode.ChildNodes.Count; i++)
				{
					//Загрузка параметров.
					this.Name = propertiesNode["Name"].InnerText;
					this.Company = propertiesNode["Company"].InnerText;
					this.Author = propertiesNode["Author"].InnerText;
					this.CreatedDate = DateTime.FromBinary(Convert.ToInt64(propertiesNode["CreatedDate"].InnerText));
					this.ChangeDate = DateTime.FromBinary(Convert.ToInt64(propertiesNode["ChangeDate"].InnerText));
					this.Comment = propertiesNode["Comment"].InnerText;
				}
			}
		}

        #endregion Private Methods

        #endregion Methods

		public virtual void Build()
		{
			throw new NotImplementedException("Build");
		}

		public virtual void Import(string path)
		{
			throw new NotImplementedException("Import");
		}
	}
	
}
