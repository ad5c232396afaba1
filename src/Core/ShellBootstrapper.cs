using Caliburn.Micro;
using NLog;

namespace Dalmemex.OPC.Configurator.Core
{
    /// <summary>
    /// Запуск программы: контейнер и журнал, общие для всех модулей.
    /// </summary>
    internal class ShellBootstrapper
    {
        public static SimpleContainer Container { get; } = new SimpleContainer();

        public static Logger Logger { get; } = NLog.LogManager.GetLogger("Configurator");
    }
}
