using System.Windows;

namespace Dalmemex.OPC.Configurator
{
    /// <summary>
    /// Приложение конфигуратора.
    /// </summary>
    public partial class App : Application
    {
    }
}
