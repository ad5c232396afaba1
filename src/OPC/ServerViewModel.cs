/*
 * Holds the editable server-level settings shown as a single explorer item: a fixed display name,
 * selection state, context-menu entries, log level, tag view type and configuration version. Each
 * settable value is stored through SetField from the base class. The option tables for log level
 * and tag view type are read-only lookups that a view can offer as choices.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Dalmemex.OPC.Common;
using Dalmemex.OPC.Configurator.Workspace;
using Dalmemex.Common.Wpf;

namespace Dalmemex.OPC.Configurator.OPC
{
    internal sealed class ServerViewModel : ValidationViewModelBase, IExplorerItem
    {
        public string Name
        {
            get { return name; }
            // The setter discards the value, so Name keeps returning the label from the readonly
            // field.
            set { }
        }

        readonly string name = "OPC-сервер";

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                SetField(ref isSelected, value);
            }
        }

        /// <summary>
        /// Starts empty, and replacing the list through this auto-property setter raises no change
        /// notification.
        /// </summary>
        public List<ContextMenuVM> ConMenuCmdList { get; set; } = new List<ContextMenuVM>();

        /// <summary>
        /// Static and built once, so every instance returns the same dictionary, and a change made
        /// through LogLevelCollection is seen by all instances.
        /// </summary>
        private static readonly Dictionary<LogLevel, string> logLevelCollection = new Dictionary<LogLevel, string>
                                                                                  {
                                                                                      {LogLevel.Opc_LogLevel_None, "Выключен"},
                                                                                      {LogLevel.Opc_LogLevel_Error, "Ошибки"},
                                                                                      {LogLevel.Opc_LogLevel_Warning, "Предупреждения"},
                                                                                      {LogLevel.Opc_LogLevel_Debug, "Отладочная информация"}
                                                                                  };

        public Dictionary<LogLevel, string> LogLevelCollection
        {
            get { return logLevelCollection; }
        }


        private LogLevel logLevel;
        public LogLevel LogLevel
        {
            get { return logLevel; }
            set
            {
                SetField(ref logLevel, value);
            }
        }

        /// <summary>
        /// Forwards to the table in Common on each read instead of keeping its own copy.
        /// </summary>
        public Dictionary<int, string> TagViewTypeCollection { get { return Common.Common.TagViewTypeCollection; } }
        
        public int ConfigVersion
        {
            get { return configVersion; }
            set { SetField(ref configVersion, value); }
        }

        /// <summary>
        /// A new instance starts with version 3 and tag view type 2. The TagViewType setter does
        /// not check the value against TagViewTypeCollection.
        /// </summary>
        private int configVersion = 3;

        private int tagViewType = 2;
        public int TagViewType
        {
            get { return tagViewType; }
            set
            {
                SetField(ref tagViewType, value); 
            }
        }
    }


}
