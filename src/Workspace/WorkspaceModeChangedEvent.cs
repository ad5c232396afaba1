/*
 * Holds a ConfiguratorMode that is set once in the constructor and exposed read-only through Mode,
 * so it cannot change afterwards.
 */
using System.Windows.Controls;

namespace Dalmemex.OPC.Configurator.Workspace
{
    public class WorkspaceModeChangedEvent
    {
        private readonly ConfiguratorMode mode;

        public ConfiguratorMode Mode
        {
            get { return mode; }
        }

        public WorkspaceModeChangedEvent(ConfiguratorMode mode)
        {
            this.mode = mode;
        }
    }
}
