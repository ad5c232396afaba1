using System.Collections.Generic;
using System.Collections.ObjectModel;

using Dalmemex.Common;
using Dalmemex.Common.ComponentModel;


namespace Dalmemex.OPC.Configurator.Workspace
{
    /// <summary>
    /// Класс, представляющий элемент-папку в обозревателе решений.
    /// </summary>
    internal class ExplorerFolderViewModel : NotifyPropertyChangedBase, IExplorerFolder
	{
        #region Fields

        /// <summary> Поле для свойства Name. </summary>
        string name = string.Empty;

        /// <summary> Поле для свойства IsSelected. </summary>
        bool isSelected = false;

        /// <summary> Поле для свойства IsExpanded. </summary>
        protected bool isExpanded = false;



        #endregion Fields


        /// <summary>
        /// Свойство "Имя".
        /// </summary>
        public string Name
        {
            get { return this.name; }
            // SetField raises Name change notification only when the value really changes.
            set { this.SetField<string>(ref this.name, value, "Name"); }
        }

		/// <summary>
		/// Возвращает или устанавливает значение, указывающее, выбран ли этот объект.
		/// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set { this.SetField<bool>(ref isSelected, value, "IsSelected"); }
        }

        /// <summary>
        /// Возвращает или устанавливает значение, указывающее, развернут ли этот объект.
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set { this.SetField<bool>(ref isExpanded, value, "IsExpanded"); }
        }

        /// <summary>
        /// Свойство "Дочернии элементы". - Список объектов пользовательского интерфейса, 
        /// привязанных к дочерним объектам обозреваетля решений.
        /// </summary>
        public ObservableCollection<IExplorerItem> ChildItems{get; set;} = new ObservableCollection<IExplorerItem>();

		/// <summary>
		/// Получает или задает список пунктов контекстного меню для объекта.
		/// </summary>
		public List<ContextMenuVM> ConMenuCmdList{get; set;} = new List<ContextMenuVM>();
        

		/// <summary>
		/// A null name throws at once; an empty string is accepted and shown as it is.
		/// </summary>
		public ExplorerFolderViewModel(string name)
		{
			ThrowIf.Argument.IsNull(name, "name");
			this.Name = name;

		}

		/// <summary>
		/// The title goes through the other constructor first, so its null check runs before the
		/// one below; the items are copied into the observable collection, and later changes to the
		/// caller's list are not seen by the tree.
		/// </summary>
		public ExplorerFolderViewModel(string title, List<IExplorerItem> childItems)
			: this(title)
		{
            ThrowIf.Argument.IsNull(title, "title");
            ThrowIf.Argument.IsNull(childItems, "childItems");

            foreach (var item in childItems)
				ChildItems.Add(item);
        }

		/// <summary>
		/// Changes the observable collection, so a bound tree shows the new child straight away.
		/// </summary>
		public void AddChildItem(IExplorerItem childItem)
		{
			ThrowIf.Argument.IsNull(childItem, "childItem");

			ChildItems.Add(childItem);
		}
	}

}
