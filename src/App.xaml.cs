/*
 * Starts the configurator: after the base WPF startup, ShellBootstrapper sets up logging, the
 * container and the modules, then shows the main window.
 */
using System.Windows;

using Dalmemex.OPC.Configurator.Core;

namespace Dalmemex.OPC.Configurator
{
    /// <summary>
    /// Приложение конфигуратора.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new ShellBootstrapper().Run();
        }
    }
}
