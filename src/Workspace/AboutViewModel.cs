using System.Reflection;

namespace Dalmemex.OPC.Configurator.Workspace
{
	/// <summary>
	/// Reads the window texts once, from the attributes of the executing assembly; each lookup
	/// takes element [0], so a missing attribute throws during construction instead of leaving a
	/// blank field.
	/// </summary>
	internal class AboutViewModel
	{
        #region Properties

		/// <summary> Свойство "Заголовок окна". </summary>
		public string Title { get; private set; }

		/// <summary> Свойство "Продукт". </summary>
		public string ProductName { get; private set; }

		/// <summary> Свойство "Версия". </summary>
		public string Version { get; private set; }

		/// <summary> Свойство "Копирайт". </summary>
		public string Copyright { get; private set; }

		/// <summary> Свойство "Компания". </summary>
		public string CompanyName { get; private set; }

		/// <summary> Свойство "Описание". </summary>
		public string Description { get; private set; }

        #endregion Properties

        /// <summary> Ссылка на исполняемую сборку. </summary>
        Assembly app = Assembly.GetExecutingAssembly();

        #region Constructors

        /// <summary>Конструктор класса.</summary>
        public AboutViewModel()
		{
			//Заголовок
			AssemblyTitleAttribute title = (AssemblyTitleAttribute)app.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0];
			
			//Продукт
			AssemblyProductAttribute product = (AssemblyProductAttribute)app.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0];
		
			//Копирайт
			AssemblyCopyrightAttribute copyright = (AssemblyCopyrightAttribute)(app.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0]);

			//Компания
			AssemblyCompanyAttribute company = (AssemblyCompanyAttribute)(app.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)[0]);
			
			//Описание
			AssemblyDescriptionAttribute description = (AssemblyDescriptionAttribute)app.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)[0];
			
			//Версия
			System.Version version = app.GetName().Version;

			Title = string.Format("About {0}", title.Title);
			ProductName = product.Product;
			Version = string.Format("Version {0}", version.ToString());
			Copyright = copyright.Copyright;
			CompanyName = company.Company;
			Description = description.Description;
        }
        #endregion Constructors
    }
}
