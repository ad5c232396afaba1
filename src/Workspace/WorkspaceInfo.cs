/*
 * Exposes the main window's size, position and panel layout as bindable properties stored in the
 * Workspace settings object. Every getter reads straight from that settings object. Every setter
 * writes a changed value and saves the settings at once, and does nothing if the value equals what
 * is stored. The window-state setter records the live state in a private field. The position and
 * size setters check that field and drop updates while the window is minimized, so the last normal
 * geometry is kept. Only the three panel-visibility setters raise change notifications.
 */
using System.Windows;
using System.Xml.Serialization;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Common.Wpf;
using Dalmemex.OPC.Configurator;

namespace Dalmemex.OPC.Configurator.Workspace
{
    internal class WorkspaceInfo : ViewModelBase
    {
        #region Размер и состояния окна

        public double Width
        {
            get { return Dalmemex.OPC.Configurator.Properties.Workspace.Default.Width; }
            set
            {
                // Reads the field, not the stored state. WindowState's setter fills it, and until
                // that setter runs the field holds the enum default Normal, so sizes are accepted.
                if (windowState == WindowState.Minimized)
                    return;
                // Saving only on a real change avoids a settings write for each repeated binding
                // update. For example, setting 800 when 800 is already stored does nothing.
                if (value != Dalmemex.OPC.Configurator.Properties.Workspace.Default.Width)
                {
                    Dalmemex.OPC.Configurator.Properties.Workspace.Default.Width = value;
                    SaveWorkspaceSettings();
                }
            }
        }


        public double Height
        {
            get { return Dalmemex.OPC.Configurator.Properties.Workspace.Default.Height; }
            set
            {
                if (windowState == WindowState.Minimized)
                    return;
                if (value != Dalmemex.OPC.Configurator.Properties.Workspace.Default.Height)
                {
                    Dalmemex.OPC.Configurator.Properties.Workspace.Default.Height = value;
                    SaveWorkspaceSettings();
                }
            }
        }


        /// <summary> Текущее состояние окна, в том числе свёрнутое, которое не сохраняется. </summary>
        private WindowState windowState;

        public WindowState WindowState
        {
            // Returns the stored state rather than the field, so reading after the window is
            // minimized still gives the last state that was not minimized.
            get { return Dalmemex.OPC.Configurator.Properties.Workspace.Default.WindowState; }
            set
            {
                // The current state is kept, so the other setters skip minimized geometry. Minimized
                // is never stored, so the next session never starts minimized.
                windowState = value;
                if (value == WindowState.Minimized)
                    return;
                if (value != Dalmemex.OPC.Configurator.Properties.Workspace.Default.WindowState)
                {
                    Dalmemex.OPC.Configurator.Properties.Workspace.Default.WindowState = value;
                    SaveWorkspaceSettings();
                }
            }
        }

        public double Top
        {
            get { return Dalmemex.OPC.Configurator.Properties.Workspace.Default.Top; }
            set
            {
                // Same minimized guard as Width and Height, so coordinates reported while
                // minimized are never persisted.
                if (windowState == WindowState.Minimized)
                    return;
                if (value != Dalmemex.OPC.Configurator.Properties.Workspace.Default.Top)
                {
                    Dalmemex.OPC.Configurator.Properties.Workspace.Default.Top = value;
                    SaveWorkspaceSettings();
                }
            }
        }


        public double Left
        {
            get { return Dalmemex.OPC.Configurator.Properties.Workspace.Default.Left; }
            set
            {
                if (windowState == WindowState.Minimized)
                    return;
                if (value != Dalmemex.OPC.Configurator.Properties.Workspace.Default.Left)
                {
                    Dalmemex.OPC.Configurator.Properties.Workspace.Default.Left = value;
                    SaveWorkspaceSettings();
                }
            }
        }

        public GridLength ExplorerTreeWidth
        {
            get { return Dalmemex.OPC.Configurator.Properties.Workspace.Default.ExplorerTreeWidth; }
            set
            {
                // GridLength equality compares both the number and the unit type, so changing 200
                // pixels to 200 star counts as a change and is saved.
                if (value != Dalmemex.OPC.Configurator.Properties.Workspace.Default.ExplorerTreeWidth)
                {
                    Dalmemex.OPC.Configurator.Properties.Workspace.Default.ExplorerTreeWidth = value;
                    SaveWorkspaceSettings();
                }
            }
        }

        public bool ExplorerPanelVisibility
        {
            get { return Dalmemex.OPC.Configurator.Properties.Workspace.Default.ExplorerPanelVisibility; }
            set
            {
                if (value != Dalmemex.OPC.Configurator.Properties.Workspace.Default.ExplorerPanelVisibility)
                {
                    Dalmemex.OPC.Configurator.Properties.Workspace.Default.ExplorerPanelVisibility = value;
                    SaveWorkspaceSettings();
                    // Raised after saving so bound views refresh. The size, position and width
                    // setters raise no notification of their own.
                    NotifyOfPropertyChange("ExplorerPanelVisibility");
                }
            }
        }

        public GridLength ContextPanelWidth
        {
            get { return Dalmemex.OPC.Configurator.Properties.Workspace.Default.ContextPanelWidth; }
            set
            {
                if (value != Dalmemex.OPC.Configurator.Properties.Workspace.Default.ContextPanelWidth)
                {
                    Dalmemex.OPC.Configurator.Properties.Workspace.Default.ContextPanelWidth = value;
                    SaveWorkspaceSettings();
                }
            }
        }

        public GridLength LogHeight
        {
            get { return Dalmemex.OPC.Configurator.Properties.Workspace.Default.LogHeight; }
            set
            {
                if (value != Dalmemex.OPC.Configurator.Properties.Workspace.Default.LogHeight)
                {
                    Dalmemex.OPC.Configurator.Properties.Workspace.Default.LogHeight = value;
                    SaveWorkspaceSettings();
                }
            }
        }

        public bool LogPanelVisibility
        {
            get { return Dalmemex.OPC.Configurator.Properties.Workspace.Default.LogPanelVisibility; }
            set
            {
                if (value != Dalmemex.OPC.Configurator.Properties.Workspace.Default.LogPanelVisibility)
                {
                    Dalmemex.OPC.Configurator.Properties.Workspace.Default.LogPanelVisibility = value;
                    SaveWorkspaceSettings();
                    NotifyOfPropertyChange("LogPanelVisibility");
                    // LogHeight is announced as well, so bindings that read it are refreshed
                    // whenever the log panel is shown or hidden.
                    NotifyOfPropertyChange("LogHeight");
                }
            }
        }

        public bool ContextPanelVisibility
        {
            get { return Dalmemex.OPC.Configurator.Properties.Workspace.Default.ContextPanelVisibility; }
            set
            {
                if (value != Dalmemex.OPC.Configurator.Properties.Workspace.Default.ContextPanelVisibility)
                {
                    Dalmemex.OPC.Configurator.Properties.Workspace.Default.ContextPanelVisibility = value;
                    SaveWorkspaceSettings();
                    NotifyOfPropertyChange("ContextPanelVisibility");
                }
            }
        }
        #endregion
        
        public WorkspaceInfo()
        {

        }

        private void SaveRecentFiles()
        {
        }

        /// <summary>
        /// Saves the whole Workspace settings object, not only the value just changed. Each setter
        /// calls this after writing a new value.
        /// </summary>
        private void SaveWorkspaceSettings()
        {
            Dalmemex.OPC.Configurator.Properties.Workspace.Default.Save();
        }
    }
}
