/*
 * Connects the OPC part to the program. The constructor maps the OPC project, server and device
 * view models to the shared explorer tree item view, and Initialize adds the OPC project type to
 * the types offered for new projects.
 */
using Caliburn.Micro;
using Dalmemex.Common.Wpf;

using Dalmemex.OPC.Configurator.Contracts;
using Dalmemex.OPC.Configurator.Core;
using Dalmemex.OPC.Configurator.Workspace;


namespace Dalmemex.OPC.Configurator.OPC
{
	internal class ModuleImpl : IModule
	{
		public ModuleImpl(SimpleContainer container)
		{
			// Проект - папка дерева: под ним показываются сервер и папка устройств.
			HierarchicalDataTemplateManager.RegisterDataTemplate<ProjectOPCViewModel,
				Workspace.ExplorerFolder.ExplorerFolderExplorerItemView>();
			// Each mapping binds ChildItems, so these view models show their children beneath them
			// in the tree.
			HierarchicalDataTemplateManager.RegisterDataTemplate<ServerViewModel,
				Workspace.ExplorerFolder.ExplorerFolderExplorerItemView>();
			HierarchicalDataTemplateManager.RegisterDataTemplate<DeviceViewModel,
				Workspace.ExplorerFolder.ExplorerFolderExplorerItemView>();
		}

		/// <summary>
		/// Инициализация модуля: регистрация типа проекта OPC-сервера.
		/// </summary>
		public void Initialize()
		{
			// ProjectType reads the Guid attribute of ProjectOPCViewModel, so without that
			// attribute this call throws.
			ProjectBaseViewModel.RegisterProjectType(new ProjectType("Проект OPC-сервера", typeof(ProjectOPCViewModel)));
		}
	}
}
