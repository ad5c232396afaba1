/*
 * User-scoped settings that keep the main window's size, position and state, the sizes of its
 * three panels, whether each panel is shown, and the recent file list. Each property reads and
 * writes the settings indexer under its own name and casts to its declared type, so the key string
 * and the type must match the property. Default strings are converted to the property type when
 * nothing is saved yet. Values are stored per user once Save from ApplicationSettingsBase is
 * called.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.Windows;

namespace Dalmemex.OPC.Configurator.Properties
{
    /// <summary>
    /// Настройки пользователя: размеры и состояние окна и панелей, последние файлы.
    /// </summary>
    internal sealed class Workspace : ApplicationSettingsBase
    {
        /// <summary>
        /// One shared instance, made thread-synchronized through SettingsBase.Synchronized.
        /// </summary>
        public static Workspace Default { get; } = (Workspace)Synchronized(new Workspace());

        [UserScopedSetting, DefaultSettingValue("1024")]
        public double Width { get { return (double)this["Width"]; } set { this["Width"] = value; } }

        [UserScopedSetting, DefaultSettingValue("768")]
        public double Height { get { return (double)this["Height"]; } set { this["Height"] = value; } }

        [UserScopedSetting, DefaultSettingValue("100")]
        public double Top { get { return (double)this["Top"]; } set { this["Top"] = value; } }

        [UserScopedSetting, DefaultSettingValue("100")]
        public double Left { get { return (double)this["Left"]; } set { this["Left"] = value; } }

        /// <summary>
        /// The default "Normal" is parsed as WindowState.Normal.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Normal")]
        public WindowState WindowState { get { return (WindowState)this["WindowState"]; } set { this["WindowState"] = value; } }

        /// <summary>
        /// GridLength's type converter turns "250" into a fixed length of 250 pixels; the same
        /// applies to the other panel sizes.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("250")]
        public GridLength ExplorerTreeWidth { get { return (GridLength)this["ExplorerTreeWidth"]; } set { this["ExplorerTreeWidth"] = value; } }

        [UserScopedSetting, DefaultSettingValue("250")]
        public GridLength ContextPanelWidth { get { return (GridLength)this["ContextPanelWidth"]; } set { this["ContextPanelWidth"] = value; } }

        [UserScopedSetting, DefaultSettingValue("150")]
        public GridLength LogHeight { get { return (GridLength)this["LogHeight"]; } set { this["LogHeight"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ExplorerPanelVisibility { get { return (bool)this["ExplorerPanelVisibility"]; } set { this["ExplorerPanelVisibility"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ContextPanelVisibility { get { return (bool)this["ContextPanelVisibility"]; } set { this["ContextPanelVisibility"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool LogPanelVisibility { get { return (bool)this["LogPanelVisibility"]; } set { this["LogPanelVisibility"] = value; } }

        /// <summary>
        /// Has no default, so it is null until a value is stored; RecentFiles accepts null and
        /// starts empty.
        /// </summary>
        [UserScopedSetting]
        public StringCollection RecentFileList { get { return (StringCollection)this["RecentFileList"]; } set { this["RecentFileList"] = value; } }
    }
}
