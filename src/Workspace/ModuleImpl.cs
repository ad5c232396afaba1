/*
 * Registers the explorer-folder view template and the workspace view model as the single IShell in
 * the container when constructed; Initialize does nothing.
 */
using Caliburn.Micro;
using Dalmemex.Common.Wpf;

using Dalmemex.OPC.Configurator.Contracts;


namespace Dalmemex.OPC.Configurator.Workspace
{
	internal class ModuleImpl : IModule
	{
		public ModuleImpl(SimpleContainer container)
		{
			HierarchicalDataTemplateManager.RegisterDataTemplate<ExplorerFolderViewModel,
				ExplorerFolder.ExplorerFolderExplorerItemView>();
			container.Singleton<IShell, WorkspaceViewModel>();
		}
		
		/// <summary>
		/// Инициализация модуля.
		/// </summary>
		public void Initialize()
		{
		}
	}
}
