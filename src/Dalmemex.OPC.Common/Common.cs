using System;
using System.Collections.Generic;
using System.IO;

namespace Dalmemex.OPC.Common
{
    /// <summary>
    /// Общие таблицы подписей и пути к файлам конфигурации OPC-сервера.
    /// </summary>
    public static class Common
    {
        /// <summary> Способы представления тегов: ключ хранится в проекте. </summary>
        public static readonly Dictionary<int, string> TagViewTypeCollection = new Dictionary<int, string>
        {
            { 1, "Общий список, имена с префиксом устройства" },
            { 2, "Группа тегов на каждое устройство" }
        };

        public static readonly Dictionary<TagIsaType, string> TagIsaTypeDictionary = new Dictionary<TagIsaType, string>
        {
            { TagIsaType.Boolean, "Логический" },
            { TagIsaType.Int, "Целый" },
            { TagIsaType.Time, "Таймер" }
        };

        /// <summary> Подпись пишется в конфигурацию сервера как тип значения тега. </summary>
        public static readonly Dictionary<TagOPCType, string> TagOPCTypeDictionary = new Dictionary<TagOPCType, string>
        {
            { TagOPCType.Bool, "boolean" },
            { TagOPCType.Int, "int32" },
            { TagOPCType.Float, "float" }
        };

        #region Пути к файлам конфигурации

        /// <summary> Папка конфигурации сервера в папке программы. </summary>
        public static readonly string ServerConfigDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");

        /// <summary> Папка библиотек сервера. </summary>
        public static readonly string ServerLibrariesDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Libraries");

        public static readonly string MasterOPCConfigFilePath = Path.Combine(ServerConfigDirectory, "Master.config");

        /// <summary> Папка конфигурации протокольного драйвера. </summary>
        public static readonly string DriverConfigDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Driver");

        public static readonly string OPCConfigFilePath = Path.Combine(DriverConfigDirectory, "OPCConfig.xml");

        public static readonly string DriverDescriptionFilePath = Path.Combine(DriverConfigDirectory, "DriverDescription.xml");

        public static readonly string DescriptionFilePath = Path.Combine(DriverConfigDirectory, "Description.xml");

        public static readonly string DescriptionGroupFilePath = Path.Combine(DriverConfigDirectory, "DescriptionGroup.xml");

        #endregion
    }
}
