/*
 * Builds the program at startup in a fixed order: a fresh NLog configuration, singleton event
 * aggregator and window manager in the shared container, each module's Initialize, and finally the
 * main window. The window's DataContext is the IShell taken from that container.
 */
using Caliburn.Micro;
using NLog;
using NLog.Config;

using Dalmemex.OPC.Configurator.Contracts;
using Dalmemex.OPC.Configurator.Workspace;

namespace Dalmemex.OPC.Configurator.Core
{
    /// <summary>
    /// Запуск программы: журнал, контейнер, модули и главное окно.
    /// </summary>
    internal class ShellBootstrapper
    {
        public static SimpleContainer Container { get; } = new SimpleContainer();

        public static Logger Logger { get; } = NLog.LogManager.GetLogger("Configurator");

        public void Run()
        {
            // WorkspaceViewModel добавляет правило в эту конфигурацию журнала.
            NLog.LogManager.Configuration = new LoggingConfiguration();

            Container.Singleton<IEventAggregator, EventAggregator>();
            Container.Singleton<IWindowManager, WindowManager>();

            // Modules are constructed and then initialized in array order, Workspace before OPC.
            IModule[] modules = { new Workspace.ModuleImpl(Container), new OPC.ModuleImpl(Container) };
            foreach (var module in modules)
                module.Initialize();

            // The module loop must run first: IShell is resolved from the container here, and the
            // bootstrapper itself registers no IShell.
            new WorkspaceView { DataContext = Container.GetInstance<IShell>() }.Show();
        }
    }
}
