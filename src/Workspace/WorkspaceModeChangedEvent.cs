using System.Windows.Controls;

namespace Dalmemex.OPC.Configurator.Workspace
{
    /// <summary>
    /// Payload published when the workspace mode changes; the mode is fixed at construction and
    /// read-only afterwards.
    /// </summary>
    public class WorkspaceModeChangedEvent
    {
        private readonly WorkspaceMode mode;

        public WorkspaceMode Mode
        {
            get { return mode; }
        }

        public WorkspaceModeChangedEvent(WorkspaceMode mode)
        {
            this.mode = mode;
        }
    }
}
