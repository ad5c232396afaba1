/*
 * Holds one OPC configuration project in the explorer tree as a server node and a device folder,
 * and persists it to a .cfgproj XML file under ProjectDirectory. Save writes the project,
 * OPCServer and DeviceList elements, and Load looks them up by the same names, so a field added to
 * one must be added to the other. Import fills the same device folder from a line-based text file
 * of [server], [connections], [targets] and [backup] sections. Build first runs Compile, which
 * checks for clashing IP addresses, Modbus addresses, tag names and tag addresses. Only if every
 * check passes does it call GenerateConfig, which writes the runtime OPC and server XML files and
 * the driver description, then sets the master configuration's DefaultFileName.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using InSAT.MasterOpc.Common;
using MasterOpc.Processing;
using MasterOpc.Processing.Resources;
using NLog;
using System.IO;
using Dalmemex.Common.Wpf;
using Dalmemex.OPC.Common;
using Dalmemex.OPC.Configurator.Core;
using Dalmemex.OPC.Configurator.Workspace;
using LogLevel = Dalmemex.OPC.Common.LogLevel;

namespace Dalmemex.OPC.Configurator.OPC
{
    /// <summary>
    /// The constructor reads this attribute's value by reflection and exposes it as GUID, so
    /// changing the attribute changes the identifier that Save writes into every project file.
    /// </summary>
    [Guid("AC3D6BB4-E5E6-4997-A77E-9CDFC7AB478A")]
    internal sealed class ProjectOPCViewModel : ProjectBaseViewModel
    {
        #region Fields
        /// <summary>
        /// Taken from the shell's shared logger in the constructor; Compile reports each validation
        /// failure through it as a warning and returns false rather than throwing.
        /// </summary>
        private Logger logger;

        /// <summary>
        /// The explorer folder whose ChildItems form the project's device list. GetDeviceList,
        /// Load, Import and AddDevice all read or write this collection, and it sits after the
        /// server node in the project's children.
        /// </summary>
        private ExplorerFolderViewModel folderDevices;

        /// <summary>
        /// Set once from the class's GuidAttribute, so every instance of this class reports the
        /// same value.
        /// </summary>
        private readonly string guid;

        /// <summary>
        /// Server settings node. Save, Load, Import and GenerateServerOptions2 read or write its
        /// Name, LogLevel, ConfigVersion and TagViewType, and each new device receives it when it
        /// is constructed.
        /// </summary>
        private ServerViewModel server;
        #endregion

        #region Properties
        public override string GUID
        {
            get { return guid; }
        }

        public ServerViewModel Server
        {
            get { return server; }
            // The setter is private, so only this class replaces the server node.
            private set { SetField(ref server, value); }
        }
        #endregion

        /// <summary>
        /// Builds the fixed tree: the server node first, then a device folder that starts expanded
        /// and carries a context-menu entry bound to AddNewDeviceCmd. The folder starts empty;
        /// Load, Import or the menu command fill it.
        /// </summary>
        public ProjectOPCViewModel()
        {
            // GetCustomAttribute returns null when the attribute is absent, so removing the Guid
            // attribute from the class would make the next line throw NullReferenceException.
            var guidAttrib =
                (GuidAttribute) Attribute.GetCustomAttribute(typeof(ProjectOPCViewModel), typeof(GuidAttribute));

            this.guid = guidAttrib.Value;

            this.logger = ShellBootstrapper.Logger;

            this.Server = new ServerViewModel();

            if (this.Server != null)
                ChildItems.Add(this.Server);

            this.folderDevices = new ExplorerFolderViewModel("Устройства");

            // The entry uses the lazily created AddNewDeviceCmd, whose CanExecute returns true, so
            // the entry is always enabled.
            this.folderDevices.ConMenuCmdList.Add(new ContextMenuVM("Добавить устройство", AddNewDeviceCmd));
            this.folderDevices.IsExpanded = true;

            ChildItems.Add(this.folderDevices);
        }

        #region Methods

        /// <summary>
        /// Makes a detached element whose text is innerText; the caller must append it. Save and
        /// the generated server and device options use it for every plain value element.
        /// </summary>
        private XmlNode CreateXmlNode(XmlDocument document, string name, string innerText)
        {
            XmlElement node = document.CreateElement(name);
            node.InnerText = innerText;
            return node;
        }

        /// <summary>
        /// Writes the whole project to ProjectDirectory\Name.cfgproj in two passes. An
        /// XmlTextWriter first creates the file holding only a UTF-8 declaration and an empty
        /// Config root. That file is then loaded into an XmlDocument, the Project, OPCServer and
        /// DeviceList elements are appended under Config, and the document is saved back over the
        /// same path.
        /// </summary>
        public override void Save()
        {
            // The path is rebuilt from Name on each save, so after a rename Save writes a new file
            // and the old one stays on disk.
            ProjectFilePath = $"{this.ProjectDirectory}\\{this.Name}.cfgproj";
            // An existing file at this path is overwritten by the empty Config skeleton.
            var textWriter = new XmlTextWriter(this.ProjectFilePath, Encoding.UTF8);

            // Запись заголовка документа
            textWriter.WriteStartDocument();
            // Запись корневого узла
            textWriter.WriteStartElement("Config");
            // Закрытие элемента Config
            textWriter.WriteEndElement();

            // Закрытие документа
            textWriter.Close();

            // The DocumentElement used below is the Config root that was just written; the writer
            // is closed first, so the file can be read.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(ProjectFilePath);

            XmlNode projectNode = xmlDoc.CreateElement("Project");
            xmlDoc.DocumentElement.AppendChild(projectNode);
            projectNode.AppendChild(CreateXmlNode(xmlDoc, "Guid", this.GUID));
            projectNode.AppendChild(CreateXmlNode(xmlDoc, "Name", this.Name));
            projectNode.AppendChild(CreateXmlNode(xmlDoc, "Company", this.Company));
            projectNode.AppendChild(CreateXmlNode(xmlDoc, "Author", this.Author));
            // Dates are stored as DateTime.ToBinary values in decimal text, which keeps the
            // DateTimeKind; Load turns them back with DateTime.FromBinary.
            projectNode.AppendChild(CreateXmlNode(xmlDoc, "CreatedDate", this.CreatedDate.ToBinary().ToString()));

            // ChangeDate is stamped with local time on every save before it is written, so the
            // file records the moment of this save.
            ChangeDate = DateTime.Now;
            projectNode.AppendChild(CreateXmlNode(xmlDoc, "ChangeDate", this.ChangeDate.ToBinary().ToString()));
            
            projectNode.AppendChild(CreateXmlNode(xmlDoc, "Comment", this.Comment));

            XmlNode serverNode = xmlDoc.CreateElement("OPCServer");
            xmlDoc.DocumentElement.AppendChild(serverNode);
            serverNode.AppendChild(CreateXmlNode(xmlDoc, "Name", this.Server.Name));
            // Enums are saved as their integer values, so reordering enum members would change
            // what older files load as.
            serverNode.AppendChild(CreateXmlNode(xmlDoc, "LogLevel", ((int) this.Server.LogLevel).ToString()));
            // ConfigVersion is written as the constant 3, whatever Server.ConfigVersion holds.
            // Load reads TagViewType from the file only when the version is above 2, so files
            // written here are always read back with their own TagViewType.
            serverNode.AppendChild(CreateXmlNode(xmlDoc, "ConfigVersion", "3"));
            serverNode.AppendChild(CreateXmlNode(xmlDoc, "TagViewType", this.Server.TagViewType.ToString()));

            XmlNode deviceListNode = xmlDoc.CreateElement("DeviceList");
            xmlDoc.DocumentElement.AppendChild(deviceListNode);
            // Devices are written in folder order; each Device element gets its settings followed
            // by a TagList of its tags.
            foreach (var dev in GetDeviceList())
            {
                XmlNode deviceNode = xmlDoc.CreateElement("Device");
                deviceListNode.AppendChild(deviceNode);
                // During Load each Device element is handed whole to the DeviceViewModel
                // constructor that takes an XmlNode, so the child names written here must match
                // what that constructor reads.
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "ISaGRAFProjectPath", dev.ISaGRAFProjectPath));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "ISaGRAFProjectHash", dev.ISaGRAFProjectHash));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "Name", dev.Name));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "BaudrateCode", ((int) dev.BaudrateCode).ToString()));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "ConnectionType", ((int) dev.ConnectionType).ToString()));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "DeviceType", ((int) dev.DeviceType).ToString()));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "IsRedunt", dev.IsRedunt.ToString()));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "ModbusAddress", dev.ModbusAddress.ToString()));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "ModbusAddress2", dev.ModbusAddress2.ToString()));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "PauseAfterMessage", dev.PauseAfterMessage.ToString()));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "ReadTimeout", dev.ReadTimeout.ToString()));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "Retries", dev.Retries.ToString()));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "SerialPortName", dev.SerialPortName));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "UdpIpAddress", dev.UdpIpAddress));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "UdpIpAddress2", dev.UdpIpAddress2));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "UdpPort", dev.UdpPort.ToString()));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "UdpPort2", dev.UdpPort2.ToString()));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "WaitToRetryMilliseconds", dev.WaitToRetryMilliseconds.ToString()));
                deviceNode.AppendChild(CreateXmlNode(xmlDoc, "TagPrefix", dev.TagPrefix));

                XmlNode tagListNode = xmlDoc.CreateElement("TagList");
                deviceNode.AppendChild(tagListNode);

                foreach (var tag in dev.DevTagCollection)
                {
                    XmlNode tagNode = xmlDoc.CreateElement("Tag");
                    tagListNode.AppendChild(tagNode);
                    tagNode.AppendChild(CreateXmlNode(xmlDoc, "Name", tag.Name));
                    tagNode.AppendChild(CreateXmlNode(xmlDoc, "Address", tag.Address.ToString()));
                    // IsaType and OPCType are cast to byte before formatting, so they are written
                    // as numbers from 0 to 255 rather than as enum names.
                    tagNode.AppendChild(CreateXmlNode(xmlDoc, "IsaType", ((byte)tag.IsaType).ToString()));
                    tagNode.AppendChild(CreateXmlNode(xmlDoc, "OPCType", ((byte)tag.OPCType).ToString()));
                    tagNode.AppendChild(CreateXmlNode(xmlDoc, "Description", tag.Description));
                }
            }
            // Overwrites the skeleton file with the filled document.
            xmlDoc.Save(this.ProjectFilePath);
        }

        /// <summary>
        /// Collects the folder's children that are DeviceViewModel, skipping any other node type,
        /// into a fresh list in folder order. Callers get a snapshot, so later additions to the
        /// folder do not appear in it. An empty folder yields an empty list.
        /// </summary>
        private List<DeviceViewModel> GetDeviceList()
        {
            var result = new List<DeviceViewModel>();

            foreach (var item in this.folderDevices.ChildItems)
            {
                DeviceViewModel deviceItem;

                if ((deviceItem = item as DeviceViewModel) != null)
                {
                    result.Add(deviceItem);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads ProjectDirectory\Name.cfgproj, so Name and ProjectDirectory must be set before the
        /// call. Each Config child is dispatched by element name: Project fills the project fields,
        /// OPCServer the server settings, and each DeviceList child becomes a new device. Unknown
        /// elements are ignored. Devices are appended, not replaced, so loading twice into the same
        /// instance doubles the device list.
        /// </summary>
        public override void Load()
        {
            ProjectFilePath = $"{this.ProjectDirectory}\\{this.Name }.cfgproj";

            var xmlDoc = new XmlDocument();
            // A null XmlResolver stops the document from fetching external entities or DTDs while
            // it loads.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(this.ProjectFilePath);

            // SelectNodes("Config") on the document matches only a root element named Config, so a
            // file with any other root loads nothing and raises no error.
            foreach (var node in xmlDoc.SelectNodes("Config"))
            {
                var nodeXml = (XmlNode) node;

                if (nodeXml.Name == "Config")
                {
                    foreach (XmlNode subNodeXml in nodeXml.ChildNodes)
                    {
                        switch (subNodeXml.Name)
                        {
                            case "Project":
                                {
                                    // The element indexer returns null for a missing child, so a
                                    // Project element that lacks any of these children makes
                                    // InnerText throw NullReferenceException. Name is taken from
                                    // the file and may differ from the file name used to open it.
                                    this.Name = subNodeXml["Name"].InnerText;

                                    this.Company = subNodeXml["Company"].InnerText;
                                    this.Author = subNodeXml["Author"].InnerText;

                                    // Convert.ToInt64 throws FormatException on text that is not a
                                    // decimal integer, such as a date written in readable form.
                                    this.CreatedDate = DateTime.FromBinary(Convert.ToInt64(subNodeXml["CreatedDate"].InnerText));
                                    this.ChangeDate = DateTime.FromBinary(Convert.ToInt64(subNodeXml["ChangeDate"].InnerText));
                                    this.Comment = subNodeXml["Comment"].InnerText;
                                    break;
                                }

                            case "OPCServer":
                                {
                                    this.Server.Name = subNodeXml["Name"].InnerText;
                                    this.Server.LogLevel = (LogLevel) Convert.ToInt32(subNodeXml["LogLevel"].InnerText);

                                    this.Server.ConfigVersion = Convert.ToInt32(subNodeXml["ConfigVersion"].InnerText);

                                    // Files of version 3 or later carry TagViewType. For older
                                    // files the version number itself becomes TagViewType, e.g.
                                    // version 1 gives TagViewType 1 and version 2 gives 2.
                                    if (this.Server.ConfigVersion > 2)
                                        this.Server.TagViewType = Convert.ToInt32(subNodeXml["TagViewType"].InnerText);
                                    else
                                        this.Server.TagViewType = this.Server.ConfigVersion;

                                    break;
                                }

                            case "DeviceList":
                                {
                                    // Each child is passed with the folder and the server to the
                                    // DeviceViewModel constructor that parses a node, and the
                                    // device is then appended in file order.
                                    foreach (XmlNode deviceNode in subNodeXml.ChildNodes)
                                    {
                                        var device = new DeviceViewModel(this.folderDevices, deviceNode, this.Server);

                                        AddDevice(device);
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends to the folder's children, which is the collection every other method reads
        /// devices from.
        /// </summary>
        private void AddDevice(DeviceViewModel device)
        {
            this.folderDevices.ChildItems.Add(device);
        }

        /// <summary>
        /// Creates a device with default settings and adds it. An ArgumentException from the
        /// DeviceViewModel constructor is shown to the user in an error message box and nothing is
        /// added; other exceptions propagate to the command.
        /// </summary>
        private void AddNewDevice()
        {
            try
            {
                var device = new DeviceViewModel(this.folderDevices, Server);
                AddDevice(device);
            }
            catch (ArgumentException ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Validates the device list in four passes and stops at the first clash, logging it as a
        /// warning and returning false. The passes check for distinct UDP addresses across
        /// non-serial devices, distinct Modbus addresses per serial port, distinct tag names per
        /// device and distinct tag addresses per device. Returns true only if every pass finds
        /// nothing, so an empty device list passes.
        /// </summary>
        private bool Compile()
        {
            var ds = GetDeviceList();

            // Проверка IP-адресов устройств
            var ipDict = new Dictionary<string, string>();
            foreach (var dev in ds)
            {
                // Every device whose ConnectionType is anything other than Serial takes part in
                // the IP check.
                if (dev.ConnectionType != ConnectionType.Serial)
                {
                    // A redundant device must use two different addresses for its primary and
                    // backup connections, compared as exact strings.
                    if (dev.IsRedunt && dev.UdpIpAddress == dev.UdpIpAddress2)
                    {
                        var err = $"Совпадение IP-адресов основного и резервного в устройстве '{dev.Name}'";

                        logger.Warn(err);
                        return false;
                    }

                    if (!ipDict.ContainsKey(dev.UdpIpAddress))
                    {
                        ipDict.Add(dev.UdpIpAddress, dev.Name);
                    }
                    else
                    {
                        var err = $"Совпадение IP-адресов в устройствах '{dev.Name}' и '{ipDict[dev.UdpIpAddress]}'";

                        logger.Warn(err);
                        return false;
                    }

                    if (dev.IsRedunt)
                        if (!ipDict.ContainsKey(dev.UdpIpAddress2))
                        {
                            ipDict.Add(dev.UdpIpAddress2, dev.Name);
                        }
                        else
                        {
                            var err = $"Совпадение IP-адресов в устройствах '{dev.Name}' и '{ipDict[dev.UdpIpAddress2]}'";

                            logger.Warn(err);

                            return false;
                        }
                }
            }

            // Groups devices by SerialPortName, so Modbus addresses only have to be unique among
            // devices that share a port.
            var portSerDeviceDict = new Dictionary<string, List<DeviceViewModel>>();
            // Maps a Modbus address to the name of the device that took it; it is cleared for each
            // port.
            var portSerDict = new Dictionary<ushort, string>();
            foreach (var dev in ds)
            {
                // Every device whose ConnectionType is anything other than Udp is grouped by its
                // port name.
                if (dev.ConnectionType != ConnectionType.Udp)
                {
                    if (!portSerDeviceDict.ContainsKey(dev.SerialPortName))
                    {
                        var listSer = new List<DeviceViewModel> { dev };
                        portSerDeviceDict.Add(dev.SerialPortName, listSer);
                    }
                    else
                    {
                        portSerDeviceDict[dev.SerialPortName].Add(dev);
                    }
                }
            }

            foreach (var portSerDevices in portSerDeviceDict)
            {
                // Clearing per port lets the same Modbus address appear on different ports, e.g.
                // address 1 on COM1 and again on COM2 passes.
                portSerDict.Clear();
                foreach (var dev in portSerDevices.Value)
                {
                    // As in the IP check, a redundant device's two Modbus addresses must differ
                    // from each other, and both are then reserved on the port.
                    if (dev.IsRedunt && dev.ModbusAddress == dev.ModbusAddress2)
                    {
                        var err = $"Совпадение Modbus адресов основного и резервного в устройстве '{dev.Name}' на порту '{portSerDevices.Key}'";

                        logger.Warn(err);
                        return false;
                    }

                    if (!portSerDict.ContainsKey(dev.ModbusAddress))
                    {
                        portSerDict.Add(dev.ModbusAddress, dev.Name);
                    }
                    else
                    {
                        var err = $"Совпадение Modbus адресов в устройствах '{dev.Name}' и '{portSerDict[dev.ModbusAddress]}' на порту '{portSerDevices.Key}'";

                        logger.Warn(err);
                        return false;
                    }
                    if (dev.IsRedunt)
                        if (!portSerDict.ContainsKey(dev.ModbusAddress2))
                        {
                            portSerDict.Add(dev.ModbusAddress2, dev.Name);
                        }
                        else
                        {
                            var err = $"Совпадение Modbus адресов в устройствах '{dev.Name}' и '{portSerDict[dev.ModbusAddress2]}' на порту '{portSerDevices.Key}'";

                            logger.Warn(err);
                            return false;
                        }
                }
            }

            // Tag names must be unique within one device but may repeat across devices, because
            // the map is cleared for each device.
            var nameTagDict = new Dictionary<string, string>();

            foreach (var dev in ds)
            {
                nameTagDict.Clear();
                foreach (var tag in dev.DevTagCollection)
                {
                    if (!nameTagDict.ContainsKey(tag.Name))
                    {
                        nameTagDict.Add(tag.Name, tag.Name);
                    }
                    else
                    {
                        var err = $"Совпадение имён тегов '{tag.Name}' и {nameTagDict[tag.Name]} в устройстве '{dev.Name}'";

                        logger.Warn(err);

                        return false;
                    }
                }
            }

            // Tag addresses follow the same per-device rule: two tags at address 100 on one device
            // fail, while two different devices may both use 100.
            var addrTagDict = new Dictionary<ushort, string>();

            foreach (var dev in ds)
            {
                addrTagDict.Clear();
                foreach (var tag in dev.DevTagCollection)
                {
                    if (!addrTagDict.ContainsKey(tag.Address))
                    {
                        addrTagDict.Add(tag.Address, tag.Name);
                    }
                    else
                    {
                        var err = $"Совпадение адресов тегов '{tag.Name}' и {addrTagDict[tag.Address]} в устройстве '{dev.Name}'";

                        logger.Warn(err);

                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes output files only when Compile succeeds. When a check fails, the logged warning
        /// is the only result and files from earlier builds are left unchanged.
        /// </summary>
        public override void Build()
        {
            if (Compile())
            {
                GenerateConfig();
            }
        }

        #region Import
        /// <summary>
        /// Returns without any effect when the file does not exist. Otherwise it reads the file
        /// into a MemoryStream sized to the file length, so the file is closed before parsing, and
        /// passes the stream and the path to ParseOpcCfg. The path's directory is later handed to
        /// each non-redundant device's Import.
        /// </summary>
        public override void Import(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            using (var stream = new MemoryStream())
            {
                using (var opcCfg = File.OpenRead(path))
                {
                    // SetLength makes the stream's internal buffer at least that long, so
                    // GetBuffer can be filled directly from offset 0.
                    stream.SetLength(opcCfg.Length);
                    opcCfg.Read(stream.GetBuffer(), 0, (int)opcCfg.Length);
                }
                ParseOpcCfg(stream, path);
            }
        }

        /// <summary>
        /// Works in two phases. First it reads the text line by line, removing every space,
        /// skipping blank lines and lines starting with # or ;, and switching section on each
        /// [header]. Key=value lines go into one dictionary per section, and a repeated key keeps
        /// its first value. Then it builds devices: each [backup] entry whose two targets both
        /// exist becomes one redundant device, and every target left over becomes a plain device.
        /// </summary>
        private void ParseOpcCfg(Stream stream, string path)
        {
            // Stays at Info unless the [server] section sets loglevel.
            LogLevel logLevel = LogLevel.Opc_LogLevel_Info;
            // connectionDict maps a connection name to its parameter list, targetDict a device
            // name to its target definition, and backupDict a redundant device name to its
            // "main&reserve" pair. Each value keeps all text after the first '='.
            var connectionDict = new Dictionary<string, string>();
            var targetDict = new Dictionary<string, string>();
            var backupDict = new Dictionary<string, string>();
            using (var sr = new StreamReader(stream))
            {
                string s = string.Empty;
                // block is the current section: 1 server, 2 connections, 3 targets, 4 backup, and
                // 0 for any other header or before the first one. Lines in block 0 are read but
                // not stored.
                int block = 0;
                while ((s = sr.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(s))
                    {
                        continue;
                    }

                    // Removing all spaces means keys and values cannot contain spaces, e.g. "a b =
                    // 1" is read as key ab with value 1.
                    s = s.Replace(" ", "");

                    // The line is known to be non-empty here, because empty lines and lines of
                    // white space only were skipped above.
                    var symbol = s[0];

                    if ((symbol == '#') || (symbol == ';'))
                    { 
                        continue;                        
                    }

                    if (symbol == '[')
                    {
                        // Takes the text between the first '[' and the following ']'. Header names
                        // match case-insensitively, so [Server] and [SERVER] both select block 1.
                        string header = s.Split(new char[] { '[', ']' })[1];
                        if (header.Equals("server", StringComparison.CurrentCultureIgnoreCase))
                        {
                            block = 1;
                        }
                        else if (header.Equals("connections", StringComparison.CurrentCultureIgnoreCase))
                        {
                            block = 2;
                        }
                        else if (header.Equals("targets", StringComparison.CurrentCultureIgnoreCase))
                        {
                            block = 3;
                        }
                        else if (header.Equals("backup", StringComparison.CurrentCultureIgnoreCase))
                        {
                            block = 4;
                        }
                        else
                        {
                            block = 0;
                        }
                        continue;
                    }
                    // Every non-header line that reaches this point must contain '=': without one,
                    // Split yields a single element and index 1 throws IndexOutOfRangeException,
                    // even inside an ignored section.
                    var key = s.Split(new char[]{'='})[0];
                    
                    var value = s.Split(new char[]{'='})[1];
                    switch (block)
                    {
                        case 1:
                        {
                            var values = s.Split(new char[]{'='});

                            // loglevel is parsed as a byte and cast to LogLevel, e.g. loglevel=2
                            // gives LogLevel value 2. scanrate and timeout must still be valid
                            // integers, or Convert.ToInt32 throws.
                            if (values[0].Equals("scanrate", StringComparison.CurrentCultureIgnoreCase))
                            {
                                int scaneRate = Convert.ToInt32(values[1]);
                            }
                            else if (values[0].Equals("loglevel", StringComparison.CurrentCultureIgnoreCase))
                            {
                                logLevel = (LogLevel)Convert.ToByte(values[1]);
                            }
                            else if (values[0].Equals("timeout", StringComparison.CurrentCultureIgnoreCase))
                            {
                                int timeout = Convert.ToInt32(values[1]);
                            }
                            break;
                        }
                        case 2:
                        {
                            var values = s.Split(new char[] { '=' });
                            var connKey = values[0];
                            // Removes the key and its '=' so the stored value keeps any further
                            // '=' characters, e.g. c1=udp,a=b stores "udp,a=b" under c1.
                            s = s.Remove(0, values[0].Length + 1);
                            // A repeated key keeps its first definition, and later lines with that
                            // key are dropped.
                            if (!connectionDict.ContainsKey(connKey))
                            {
                                connectionDict.Add(connKey, s);
                            }
                            break;
                        }
                        case 3:
                        {
                            var values = s.Split(new char[] { '=' });
                            var connKey = values[0];
                            s = s.Remove(0, values[0].Length + 1);
                            if (!targetDict.ContainsKey(connKey))
                            {
                                targetDict.Add(connKey, s);
                            }
                            break;
                        }

                        case 4:
                        {
                            var values = s.Split(new char[] { '=' });
                            var connKey = values[0];
                            s = s.Remove(0, values[0].Length + 1);
                            if (!backupDict.ContainsKey(connKey))
                            {
                                backupDict.Add(connKey, s);
                            }
                            break;
                        }
                    }
                }
            }

            // Imported projects always use TagViewType 1, which GenerateTags turns into a flat
            // list of device-prefixed tag names.
            this.Server.TagViewType = 1;
            this.Server.LogLevel = logLevel;

            // Redundant devices are built first, so their two targets can be removed from
            // targetDict before the plain-device pass. A backup entry that names a missing target
            // is skipped, and any of its targets that do exist remain and become plain devices.
            foreach (var keyVal in backupDict)
            {
                string deviceName = keyVal.Key;

                // The value must contain '&', or values[1] throws; e.g. pair=devA&devB gives main
                // devA and reserve devB.
                var values = keyVal.Value.Split(new char[] { '&' });

                string mainDevice = values[0];
                string reservDevice = values[1];

                if (targetDict.ContainsKey(mainDevice) && targetDict.ContainsKey(reservDevice))
                {
                    var dev = new DeviceViewModel(this.folderDevices, this.Server) { Name = deviceName, IsRedunt = true };

                    // After space removal a target definition reads
                    // connection,modbusAddress,"application"[,cpu], e.g. conn1,5,"app",mk2.
                    values = targetDict[mainDevice].Split(new char[] { ',' });

                    var conName = values[0];
                    var conType = values[1];
                    var appName = values[2].Replace("\"", "");

                    // With no fourth field the cpu is cpu2. Only mk2, compared case-insensitively,
                    // selects OvenMK2; any other text selects OvenCP2.
                    var cpu = "cpu2";

                    if (values.Length > 3)
                    {
                        cpu = values[3].Replace("\"", "");
                    }

                    if (cpu.Equals("mk2", StringComparison.CurrentCultureIgnoreCase))
                    {
                        dev.DeviceType = DeviceType.OvenMK2;
                    }
                    else
                    {
                        dev.DeviceType = DeviceType.OvenCP2;    
                    }

                    // The second field is parsed as a byte, so a value above 255 or non-numeric
                    // text throws.
                    dev.ModbusAddress = Convert.ToByte(conType);

                    // A target that refers to an undefined connection aborts the whole import with
                    // an exception. Devices already added to the folder stay there.
                    if (!connectionDict.ContainsKey(conName))
                    {
                        throw new Exception("!connectionDict.ContainsKey(conName)");
                    }

                    values = connectionDict[conName].Split(new char[] { ',' });

                    var conParamType = values[0];

                    // Connection lines read type,address,port. A serial connection throws
                    // NotImplementedException, a udp one sets the address and port, and any other
                    // type leaves the UDP fields at the device's defaults.
                    if (conParamType.Equals("serial", StringComparison.CurrentCultureIgnoreCase))
                    {
                        throw new NotImplementedException("conType serial не поддерживается");
                    }
                    if (conParamType.Equals("udp", StringComparison.CurrentCultureIgnoreCase))
                    {
                        dev.UdpIpAddress = values[1];
                        // Convert.ToUInt16 rejects ports outside 0 to 65535.
                        dev.UdpPort = Convert.ToUInt16(values[2]);
                    }


                    // The reserve target fills ModbusAddress2, UdpIpAddress2 and UdpPort2. Its cpu
                    // field is not read, so DeviceType comes from the main target.
                    values = targetDict[reservDevice].Split(new char[] { ',' });

                    conName = values[0];
                    conType = values[1];
                    appName = values[2].Replace("\"", "");

                    dev.ModbusAddress2 = Convert.ToByte(conType);

                    if (!connectionDict.ContainsKey(conName))
                    {
                        throw new Exception("!connectionDict.ContainsKey(conName)");
                    }

                    values = connectionDict[conName].Split(new char[] { ',' });

                    conParamType = values[0];

                    if (conParamType.Equals("serial", StringComparison.CurrentCultureIgnoreCase))
                    {
                        throw new NotImplementedException("conType serial не поддерживается");
                    }
                    if (conParamType.Equals("udp", StringComparison.CurrentCultureIgnoreCase))
                    {
                        dev.UdpIpAddress2 = values[1];
                        dev.UdpPort2 = Convert.ToUInt16(values[2]);
                    }

                    // Called with the application name assigned last, which is the reserve
                    // target's, before the device is added to the folder.
                    dev.ParseISaGRAFProject(appName, false);

                    this.folderDevices.ChildItems.Add(dev);

                    // Removing both targets stops the next loop from creating them again as
                    // separate plain devices; targetDict can be changed here because this loop
                    // enumerates backupDict.
                    targetDict.Remove(mainDevice);
                    targetDict.Remove(reservDevice);
                }
            }

            // Each remaining target becomes a non-redundant device named by its key, using the
            // same field layout and connection lookup as the redundant pass.
            foreach (var keyVal in targetDict)
            {
                string deviceName = keyVal.Key;

                var dev = new DeviceViewModel(this.folderDevices, this.Server) { Name = deviceName };

                var values = targetDict[deviceName].Split(new char[] { ',' });

                var conName = values[0];
                var conType = values[1];
                var appName = values[2].Replace("\"", "");

                var cpu = "cpu2";

                if (values.Length > 3)
                {
                    cpu = values[3].Replace("\"", "");
                }

                if (cpu.Equals("mk2", StringComparison.CurrentCultureIgnoreCase))
                {
                    dev.DeviceType = DeviceType.OvenMK2;
                }
                else
                {
                    dev.DeviceType = DeviceType.OvenCP2;    
                }

                dev.ModbusAddress = Convert.ToByte(conType);

                if (!connectionDict.ContainsKey(conName))
                {
                    throw new Exception("!connectionDict.ContainsKey(conName)");
                }

                values = connectionDict[conName].Split(new char[] { ',' });

                var conParamType = values[0];

                if (conParamType.Equals("serial", StringComparison.CurrentCultureIgnoreCase))
                {
                    throw new NotImplementedException("conType serial не поддерживается");
                }
                if (conParamType.Equals("udp", StringComparison.CurrentCultureIgnoreCase))
                {
                    dev.UdpIpAddress = values[1];
                    dev.UdpPort = Convert.ToUInt16(values[2]);
                }

                // Here the device is added to the folder before its Import runs with the config
                // file's directory, which is the reverse order of the redundant case.
                this.folderDevices.ChildItems.Add(dev);

                dev.Import(Path.GetDirectoryName(path));
            }

        }
        #endregion

        /// <summary>
        /// Makes sure ServerConfigDirectory exists, then writes a fixed default master
        /// configuration as one XML string to MasterOPCConfigFilePath, replacing any file there.
        /// Only LibrariesFolder varies, taken from Common.ServerLibrariesDirectory. GenerateConfig
        /// calls this only when the file is missing and later adds DefaultFileName to it.
        /// </summary>
        private void CreateMasterOPCConfig()
        {
            if (!Directory.Exists(Dalmemex.OPC.Common.Common.ServerConfigDirectory))
            {
                Directory.CreateDirectory(Dalmemex.OPC.Common.Common.ServerConfigDirectory);
            }

            var content = new StringBuilder();
            content.Append("<?xml version=\"1.0\"?>");
            content.Append("<Config xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">");
            content.Append("<IsShowItemValues>true</IsShowItemValues>");
            content.Append("<LibrariesFolder>" + Dalmemex.OPC.Common.Common.ServerLibrariesDirectory + "</LibrariesFolder>");
            content.Append("<MainWindowPosition>");
            content.Append("<Location>");
            content.Append("<X>0</X>");
            content.Append("<Y>0</Y>");
            content.Append("</Location>");
            content.Append("<Size>");
            content.Append("<Width>640</Width>");
            content.Append("<Height>480</Height>");
            content.Append("</Size>");
            content.Append("<X>0</X>");
            content.Append("<Y>0</Y>");
            content.Append("<Width>640</Width>");
            content.Append("<Height>480</Height>");
            content.Append("</MainWindowPosition>");
            content.Append("<AllowRedocking>false</AllowRedocking>");
            content.Append("<MainWindowState>Normal</MainWindowState>");
            content.Append("<FramesGridColumns>");
            content.Append("<int>30</int>");
            content.Append("<int>100</int>");
            content.Append("<int>100</int>");
            content.Append("<int>200</int>");
            content.Append("<int>200</int>");
            content.Append("</FramesGridColumns>");
            content.Append("<MessagesGridColumns>");
            content.Append("<int>30</int>");
            content.Append("<int>100</int>");
            content.Append("<int>200</int>");
            content.Append("</MessagesGridColumns>");
            content.Append("</Config>");
            File.WriteAllText(Dalmemex.OPC.Common.Common.MasterOPCConfigFilePath, content.ToString());
        }

        /// <summary>
        /// Produces the runtime files in a fixed order. It ensures the master config and
        /// directories exist, writes empty skeletons for the OPC config (root Config) and for the
        /// server file Name.m_opc (root Root), and fills them through GenerateServerOptions2 and
        /// GenerateTags while building a Config object. It then serializes that object as the
        /// driver description, loads the driver factory to produce the description and grouped
        /// description files, and finally points the master config's DefaultFileName at the server
        /// file.
        /// </summary>
        private void GenerateConfig()
        {
            if (!File.Exists(Dalmemex.OPC.Common.Common.MasterOPCConfigFilePath))
            {
                CreateMasterOPCConfig();
            }

            // The server file name follows the project Name, e.g. a project named Plant gives
            // ServerConfigDirectory\Plant.m_opc.
            string serverCfgFilePath = Dalmemex.OPC.Common.Common.ServerConfigDirectory + "\\" + Name + ".m_opc";

            if (!Directory.Exists(Dalmemex.OPC.Common.Common.ServerConfigDirectory))
            {
                Directory.CreateDirectory(Dalmemex.OPC.Common.Common.ServerConfigDirectory);
            }

            if (!Directory.Exists(Dalmemex.OPC.Common.Common.DriverConfigDirectory))
            {
                Directory.CreateDirectory(Dalmemex.OPC.Common.Common.DriverConfigDirectory);
            }

            // Запись заголовка XML-документа в файл
            XmlTextWriter textWriter = new XmlTextWriter(Dalmemex.OPC.Common.Common.OPCConfigFilePath, Encoding.UTF8);
            // Запись заголовка документа
            textWriter.WriteStartDocument();
            // Запись корневого узла
            textWriter.WriteStartElement("Config");
            // Закрытие элемента Config
            textWriter.WriteEndElement();

            // Закрытие документа
            textWriter.Close();
            textWriter = new XmlTextWriter(serverCfgFilePath, Encoding.UTF8);
            // Запись заголовка документа
            textWriter.WriteStartDocument();
            // Запись корневого узла
            textWriter.WriteStartElement("Root");
            // Закрытие элемента Root
            textWriter.WriteEndElement();

            // Закрытие документа
            textWriter.Close();

            // Both skeletons are reloaded so their DocumentElement roots exist for the appends
            // below.
            XmlDocument opcCfgDoc = new XmlDocument();
            opcCfgDoc.Load(Dalmemex.OPC.Common.Common.OPCConfigFilePath);
            XmlDocument serverCfgDoc = new XmlDocument();
            serverCfgDoc.Load(serverCfgFilePath);

            // cfg is the in-memory driver description. GenerateTags adds an Element to it for each
            // tag or device group, and it is serialized only after the tags are generated.
            var cfg = new Config();
            cfg.System.AboutDialog = "Dalmemex.OPC.Driver.AboutForm, Dalmemex.OPC.Driver";
            cfg.System.DriverDisplayName = "Da Dalmemex.OPC.Driver";

            var method = new Method()
            {
                description = "Открывает главное окно протокольного драйвера",
                displayName = "Открыть окно драйвера",
                name = "ShowDriverWindow"
            };
            cfg.Method.Add(method);

            var categoryChildGroup = new CategoryChildCategory("Group");
            var categoryChildVariable = new CategoryChildCategory("DriverItem");

            // Three categories are defined: the root variable map, Group and DriverItem. The root
            // and Group categories each accept Group and DriverItem children, while DriverItem is
            // given none.
            var category = new Category("", "Карта переменных");
            category.ChildCategory.Add(categoryChildGroup);
            category.ChildCategory.Add(categoryChildVariable);

            var categoryGroup = new Category("Group", "Группа");
            categoryGroup.ChildCategory.Add(categoryChildGroup);
            categoryGroup.ChildCategory.Add(categoryChildVariable);
            var categoryVariable = new Category("DriverItem", "Переменная");

            cfg.Category.Add(category);
            cfg.Category.Add(categoryGroup);
            cfg.Category.Add(categoryVariable);

            // The server file's root gets three Property elements: its tree name, an id that is a
            // fresh random GUID on every build, and the driver factory type name.
            serverCfgDoc.DocumentElement.AppendChild(CreateXmlProperty(serverCfgDoc, "Карта переменных", "MasterOpc.NameInTree"));
            serverCfgDoc.DocumentElement.AppendChild(CreateXmlProperty(serverCfgDoc, Guid.NewGuid().ToString(), "MasterOpc.Id"));
            serverCfgDoc.DocumentElement.AppendChild(CreateXmlProperty(serverCfgDoc, "Dalmemex.OPC.Driver.DriverFactory,Dalmemex.OPC.Driver", "DriverFactoryName"));
            // OPCServer options go into the OPC config before GenerateTags appends DeviceList,
            // which fixes the element order in that file.
            GenerateServerOptions2(opcCfgDoc);
            GenerateTags(serverCfgDoc, opcCfgDoc, cfg);
            opcCfgDoc.Save(Dalmemex.OPC.Common.Common.OPCConfigFilePath);
            serverCfgDoc.Save(serverCfgFilePath);
            // XmlSerializer adds xsi and xsd namespace declarations to the root. The file is
            // reloaded, LastChild being the root element after the XML declaration, and those two
            // attributes are removed before saving again.
            Stream file = File.Create(Dalmemex.OPC.Common.Common.DriverDescriptionFilePath);
            var xmlser = new XmlSerializer(typeof(Config));
            xmlser.Serialize(file, cfg);
            file.Close();
            XmlDocument driverDescriptionDoc = new XmlDocument();
            driverDescriptionDoc.Load(Dalmemex.OPC.Common.Common.DriverDescriptionFilePath);
            XmlNode node = driverDescriptionDoc.LastChild;
            node.Attributes.RemoveNamedItem("xmlns:xsi");
            node.Attributes.RemoveNamedItem("xmlns:xsd");
            driverDescriptionDoc.Save(Dalmemex.OPC.Common.Common.DriverDescriptionFilePath);


            string driverName = "Dalmemex.OPC.Driver.DriverFactory,Dalmemex.OPC.Driver";

            // With throwOnError set to true, GetType throws when the driver type or its assembly
            // cannot be resolved.
            var driverType = System.Type.GetType(driverName, true);
            if (driverType == null)
            {
                throw new Exception(string.Format("Не удалось загрузить тип драйвера '{0}'", driverName));
            }

            // The cast throws InvalidCastException if the created type does not implement
            // IDriverFactory.
            var driverFactory = (IDriverFactory) Activator.CreateInstance(driverType);
            if (driverFactory == null)
            {
                throw new Exception(string.Format("Не удалось создать драйвер '{0}'", driverType));
            }

            try
            {
                // AdaptersSequence may return a different factory that replaces the original. Any
                // failure is rethrown as a plain Exception whose message contains the inner
                // exception's text; the inner exception itself is not attached.
                driverFactory = AdaptersSequence.CreateSequence(driverFactory);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Произошла ошибка при загрузке надстроек потому что '{0}'", ex));
            }

            // The generator's Description text is written unchanged to DescriptionFilePath before
            // any rewriting.
            string descriptionFull = driverFactory.CreateGenerator().Description;
            File.WriteAllText(Dalmemex.OPC.Common.Common.DescriptionFilePath, descriptionFull);

            // Every occurrence of "xmlns" gets a prefix, so namespace declarations become ordinary
            // attributes and the elements carry no namespace when the XSLT runs. The unmodified
            // text is already on disk.
            descriptionFull = descriptionFull.Replace("xmlns", "qqqqqqqxmlns");
            string xsltFilePath = "AddGroups.xsl";
            var resourcesType = typeof(DummyResources);
            string descriptionGroups = "";

            // AddGroups.xsl is an embedded resource looked up in the namespace of DummyResources;
            // GetManifestResourceStream returns null when no such resource exists.
            using (Stream xsltStream = Assembly.GetAssembly(resourcesType).GetManifestResourceStream(resourcesType, xsltFilePath))
            {
                descriptionGroups = INSATSystem.Library.Xml.XsltConverting.Convert(descriptionFull, xsltStream);
                File.WriteAllText(Dalmemex.OPC.Common.Common.DescriptionGroupFilePath, descriptionGroups);
            }

            XmlDocument masterConfigDoc = new XmlDocument();
            masterConfigDoc.Load(Dalmemex.OPC.Common.Common.MasterOPCConfigFilePath);
            XmlNode masterConfigNode = masterConfigDoc.LastChild;
            // SelectSingleNode returns null when DefaultFileName is absent, so setting InnerText
            // throws and the catch appends a new element instead. Either way the element ends up
            // holding serverCfgFilePath.
            try
            {
                masterConfigNode.SelectSingleNode("DefaultFileName").InnerText = serverCfgFilePath;
            }
            catch (Exception)
            {
                XmlNode defaultFileNameNode = masterConfigDoc.CreateNode(XmlNodeType.Element, "DefaultFileName", "");
                defaultFileNameNode.InnerText = serverCfgFilePath;
                masterConfigNode.AppendChild(defaultFileNameNode);
            }
            masterConfigDoc.Save(Dalmemex.OPC.Common.Common.MasterOPCConfigFilePath);
        }

        /// <summary>
        /// Builds a detached Property element with a value attribute followed by a name attribute.
        /// The parameters take the value first, so calls read as (document, value, name).
        /// </summary>
        private XmlNode CreateXmlProperty(XmlDocument document, string value, string name)
        {
            var element = document.CreateElement("Property");
            var att = document.CreateAttribute("value");
            att.Value = value;
            element.Attributes.Append(att);

            var attName = document.CreateAttribute("name");
            attName.Value = name;
            element.Attributes.Append(attName);
            return element;
        }

        /// <summary>
        /// Writes the same four OPCServer fields as Save, including the constant ConfigVersion 3,
        /// but into the generated OPC config.
        /// </summary>
        private void GenerateServerOptions2(XmlDocument document)
        {
            XmlNode serverNode = document.CreateElement("OPCServer");
            document.DocumentElement.AppendChild(serverNode);
            serverNode.AppendChild(CreateXmlNode(document, "Name", this.Server.Name));
            serverNode.AppendChild(CreateXmlNode(document, "LogLevel", ((int)this.Server.LogLevel).ToString()));
            serverNode.AppendChild(CreateXmlNode(document, "ConfigVersion", "3"));
            serverNode.AppendChild(CreateXmlNode(document, "TagViewType", this.Server.TagViewType.ToString()));
        }

        /// <summary>
        /// Appends one Device element for the device's primary connection. A redundant device gets
        /// a second Device element with the same DeviceId and name but ModbusAddress2,
        /// UdpIpAddress2 and UdpPort2. Both elements share devId, so a tag's DeviceId refers to the
        /// pair, e.g. a redundant second device yields two Device elements with DeviceId 1.
        /// </summary>
        private void GenerateDevicesOptions2(XmlDocument document, XmlNode node, DeviceViewModel device, int devId)
        {
            XmlNode deviceNode = document.CreateElement("Device");
            node.AppendChild(deviceNode);
            deviceNode.AppendChild(CreateXmlNode(document, "DeviceId", devId.ToString()));
            deviceNode.AppendChild(CreateXmlNode(document, "Name", device.Name));
            deviceNode.AppendChild(CreateXmlNode(document, "BaudrateCode", ((int)device.BaudrateCode).ToString()));
            deviceNode.AppendChild(CreateXmlNode(document, "ConnectionType", ((int)device.ConnectionType).ToString()));
            deviceNode.AppendChild(CreateXmlNode(document, "DeviceType", ((int)device.DeviceType).ToString()));
            deviceNode.AppendChild(CreateXmlNode(document, "ModbusAddress", device.ModbusAddress.ToString()));

            deviceNode.AppendChild(CreateXmlNode(document, "PauseAfterMessage", device.PauseAfterMessage.ToString()));
            deviceNode.AppendChild(CreateXmlNode(document, "ReadTimeout", device.ReadTimeout.ToString()));
            deviceNode.AppendChild(CreateXmlNode(document, "Retries", device.Retries.ToString()));
            deviceNode.AppendChild(CreateXmlNode(document, "SerialPortName", device.SerialPortName));
            deviceNode.AppendChild(CreateXmlNode(document, "UdpIpAddress", device.UdpIpAddress));
            deviceNode.AppendChild(CreateXmlNode(document, "UdpPort", device.UdpPort.ToString()));
            deviceNode.AppendChild(CreateXmlNode(document, "WaitToRetryMilliseconds", device.WaitToRetryMilliseconds.ToString()));
            // The AppliName, AppliDate and AppliCRC values appear only in this generated output,
            // not in the project file Save writes.
            deviceNode.AppendChild(CreateXmlNode(document, "AppliName", device.AppliName));
            deviceNode.AppendChild(CreateXmlNode(document, "AppliDate", device.AppliDate));
            deviceNode.AppendChild(CreateXmlNode(document, "AppliCRC", device.AppliCRC));

            if (device.IsRedunt)
            {
                XmlNode deviceSecNode = document.CreateElement("Device");
                node.AppendChild(deviceSecNode);
                deviceSecNode.AppendChild(CreateXmlNode(document, "DeviceId", devId.ToString()));
                deviceSecNode.AppendChild(CreateXmlNode(document, "Name", device.Name));
                deviceSecNode.AppendChild(CreateXmlNode(document, "BaudrateCode", ((int)device.BaudrateCode).ToString()));
                deviceSecNode.AppendChild(CreateXmlNode(document, "ConnectionType", ((int)device.ConnectionType).ToString()));
                deviceSecNode.AppendChild(CreateXmlNode(document, "DeviceType", ((int)device.DeviceType).ToString()));

                deviceSecNode.AppendChild(CreateXmlNode(document, "ModbusAddress", device.ModbusAddress2.ToString()));
                deviceSecNode.AppendChild(CreateXmlNode(document, "PauseAfterMessage", device.PauseAfterMessage.ToString()));
                deviceSecNode.AppendChild(CreateXmlNode(document, "ReadTimeout", device.ReadTimeout.ToString()));
                deviceSecNode.AppendChild(CreateXmlNode(document, "Retries", device.Retries.ToString()));
                deviceSecNode.AppendChild(CreateXmlNode(document, "SerialPortName", device.SerialPortName));
                deviceSecNode.AppendChild(CreateXmlNode(document, "UdpIpAddress", device.UdpIpAddress2));
                deviceSecNode.AppendChild(CreateXmlNode(document, "UdpPort", device.UdpPort2.ToString()));
                deviceSecNode.AppendChild(CreateXmlNode(document, "WaitToRetryMilliseconds", device.WaitToRetryMilliseconds.ToString()));
                deviceSecNode.AppendChild(CreateXmlNode(document, "AppliName", device.AppliName));
                deviceSecNode.AppendChild(CreateXmlNode(document, "AppliDate", device.AppliDate));
                deviceSecNode.AppendChild(CreateXmlNode(document, "AppliCRC", device.AppliCRC));
            }

        }

        /// <summary>
        /// Assigns device ids by folder order starting at 0, writes each device's options into the
        /// OPC config, and lays out its tags in the server file. With TagViewType 1 every tag
        /// becomes a root-level element named prefix_tagname. Otherwise each device gets a Group
        /// element named after it that holds its tags under their plain names, and the group is
        /// added to the driver description.
        /// </summary>
        private void GenerateTags(XmlDocument serverCfgDoc, XmlDocument opcCfgDoc, Config config)
        {
            XmlNode deviceListNode = opcCfgDoc.CreateElement("DeviceList");
            opcCfgDoc.DocumentElement.AppendChild(deviceListNode);

            var ds = GetDeviceList();

            int devId = 0;
            foreach (var dev in ds)
            {
                GenerateDevicesOptions2(opcCfgDoc, deviceListNode, dev, devId);

                if (this.Server.TagViewType == 1)
                {
                    foreach (var tag in dev.DevTagCollection)
                    {
                        GenerateTag(serverCfgDoc, config, dev.TagPrefix, tag, devId);
                    }
                }
                else
                {
                    var deviceGroup = new Element()
                    {
                        category = "Group",
                        displayName = dev.Name,
                        isArchive = false,
                        kind = "Group"
                    };

                    XmlNode elementNode = serverCfgDoc.CreateElement("Element");
                    serverCfgDoc.DocumentElement.AppendChild(elementNode);
                    elementNode.AppendChild(CreateXmlProperty(serverCfgDoc, deviceGroup.displayName,
                        "MasterOpc.NameInTree"));
                    elementNode.AppendChild(CreateXmlProperty(serverCfgDoc, Guid.NewGuid().ToString(), "MasterOpc.Id"));
                    elementNode.AppendChild(CreateXmlProperty(serverCfgDoc, deviceGroup.category, "MasterOpc.Category"));
                    elementNode.AppendChild(CreateXmlProperty(serverCfgDoc, deviceGroup.kind, "MasterOpc.Kind"));
                    elementNode.AppendChild(CreateXmlProperty(serverCfgDoc, deviceGroup.displayName,
                        "MasterOpc.Description"));

                    foreach (var tag in dev.DevTagCollection)
                    {
                        GenerateTag(serverCfgDoc, deviceGroup, tag, elementNode, devId);
                    }

                    config.Element.Add(deviceGroup);
                }
                // devId advances once per device, including a redundant one that produced two
                // Device elements, e.g. a redundant device A followed by device B gives ids 0 and
                // 1.
                devId++;
            }
        }

        /// <summary>
        /// Flat layout: the element is appended to the document root, and its name joins the prefix
        /// and the tag name with an underscore, e.g. prefix PLC1 and tag Temp give PLC1_Temp. An
        /// empty prefix gives a name that starts with an underscore.
        /// </summary>
        private void GenerateTag(XmlDocument document, Config config, string prefix, TagViewModel tag, int devId)
        {
            string tagName = prefix + "_" + tag.Name;

            XmlNode elementNode = document.CreateElement("Element");
            document.DocumentElement.AppendChild(elementNode);
            // CreateTagProperties appends the tag's property children first, so the MasterOpc
            // properties added next come last in the element.
            var endElement = CreateTagProperties(document, elementNode, tag, tagName, devId);

            elementNode.AppendChild(CreateXmlProperty(document, endElement.displayName, "MasterOpc.NameInTree"));
            elementNode.AppendChild(CreateXmlProperty(document, endElement.category, "MasterOpc.Category"));
            elementNode.AppendChild(CreateXmlProperty(document, endElement.kind, "MasterOpc.Kind"));
            elementNode.AppendChild(CreateXmlProperty(document, endElement.displayName, "MasterOpc.Description"));
            elementNode.AppendChild(CreateXmlProperty(document, Guid.NewGuid().ToString(), "MasterOpc.Id"));

            config.Element.Add(endElement);
        }

        /// <summary>
        /// Grouped layout: the element goes under the device's group node and keeps the plain tag
        /// name, and its description is added to the group's Element1 list rather than to the
        /// config's root list.
        /// </summary>
        private void GenerateTag(XmlDocument document, Element root, TagViewModel tag, XmlNode node, int devId)
        {
            XmlNode elementNode = document.CreateElement("Element");
            node.AppendChild(elementNode);
            var endElement = CreateTagProperties(document, elementNode, tag, tag.Name, devId);
            elementNode.AppendChild(CreateXmlProperty(document, endElement.displayName, "MasterOpc.NameInTree"));
            elementNode.AppendChild(CreateXmlProperty(document, endElement.category, "MasterOpc.Category"));
            elementNode.AppendChild(CreateXmlProperty(document, endElement.kind, "MasterOpc.Kind"));
            elementNode.AppendChild(CreateXmlProperty(document, endElement.displayName, "MasterOpc.Description"));
            elementNode.AppendChild(CreateXmlProperty(document, Guid.NewGuid().ToString(), "MasterOpc.Id"));

            root.Element1.Add(endElement);
        }

        /// <summary>
        /// Builds the description Element for one tag as a read-only DriverItem variable. For each
        /// property it also appends a matching Property XML child to el, so the server file and the
        /// description list the properties in the same order: description, writable flag, Name,
        /// Address, DeviceId, IsaType, OPCType and value type.
        /// </summary>
        private Element CreateTagProperties(XmlDocument document, XmlNode el, TagViewModel tag, string tagName, int devId)
        {
            var element = new Element
            {
                category = "DriverItem",
                kind = "Variable",
                displayName = tagName,
                isArchive = false
            };

            //Description
            Property prDescription = CreateDescriptionProperty(document, tag.Description, el);
            element.Property.Add(prDescription);

            //IsWritable
            Property prIsWritable = CreateIsWritableProperty(document, "true", "Запись разреш.", "Запись разреш.", el);
            // The writable flag is set to true for every tag.
            element.Property.Add(prIsWritable);

            Property prTagName = CreateProperty(document, "Name", tagName, "Имя тега", "Имя тега", TypeValueType.@string, true, el);
            // The Name property holds tagName, which in the flat layout already includes the
            // device prefix.
            element.Property.Add(prTagName);
            
            Property prAddress = CreateProperty(document, "Address", tag.Address.ToString(), "Address", "Address", TypeValueType.uint16, true, el);
            element.Property.Add(prAddress);

            Property prDevId = CreateProperty(document, "DeviceId", devId.ToString(), "DeviceId", "DeviceId", TypeValueType.uint16, true, el);
            // DeviceId links the tag to the Device elements with the same id in the OPC config.
            element.Property.Add(prDevId);

            Property prIsaType = CreateProperty(document, "IsaType", ((byte)tag.IsaType).ToString(), "IsaType", "description", TypeValueType.uint16, true, el);
            element.Property.Add(prIsaType);

            Property prOPCType = CreateProperty(document, "OPCType", ((byte)tag.OPCType).ToString(), "OPCType", "description", TypeValueType.uint16, true, el);
            element.Property.Add(prOPCType);

            Property prValueType = CreateValueTypeProperty(document, tag.OPCTypeStr, "Тип тега", "description", el);
            element.Property.Add(prValueType);

            return element;
        }

        /// <summary>
        /// Describes the standard IsWriteable property as a hidden read-only boolean. defaultValue
        /// takes the value argument, while the XML child written as Standard.IsWriteable always
        /// carries the literal True.
        /// </summary>
        private Property CreateIsWritableProperty(XmlDocument document, string value, string displayName, string description, XmlNode node)
        {
            var property = new Property();
            property.defaultValue = value;
            property.description = description;
            property.displayName = displayName;
            property.isReadOnly = true;
            property.isRuntime = false;
            property.isVisible = false;
            property.standartKind = PropertyStandartKind.IsWriteable;
            property.Type = new Type(TypeValueType.boolean);
            node.AppendChild(CreateXmlProperty(document, "True", "Standard.IsWriteable"));
            return property;
        }

        /// <summary>
        /// Describes the standard ValueType property as a visible read-only string holding the
        /// tag's OPC type text, mirrored into the node as Standard.ValueType.
        /// </summary>
        private Property CreateValueTypeProperty(XmlDocument document, string value, string displayName, string description, XmlNode node)
        {
            var element = new Property();
            element.defaultValue = value;
            element.description = description;
            element.displayName = displayName;
            element.isReadOnly = true;
            element.isRuntime = false;
            element.isVisible = true;
            element.Type = new Type(TypeValueType.@string);
            element.standartKind = PropertyStandartKind.ValueType;
            node.AppendChild(CreateXmlProperty(document, value, "Standard.ValueType"));
            return element;
        }

        /// <summary>
        /// A generic read-only property with no standard kind. The XML child uses the property's
        /// own name as its name attribute, e.g. name Address and value 100 give a Property element
        /// with value 100 and name Address.
        /// </summary>
        private Property CreateProperty(XmlDocument document, string name, string value, String displayName, string description, TypeValueType valueType,
            bool isVisible, XmlNode node)
        {
            var element = new Property();
            element.defaultValue = value;
            element.description = description;
            element.displayName = displayName;
            element.isReadOnly = true;
            element.isRuntime = false;
            element.isVisible = isVisible;
            element.name = name;
            element.standartKind = PropertyStandartKind.None;
            element.Type = new Type(valueType);
            node.AppendChild(CreateXmlProperty(document, value, name));
            return element;
        }

        /// <summary>
        /// The standard Description property, visible and read-only, written to the node as
        /// Standard.Description with the tag's description text.
        /// </summary>
        private Property CreateDescriptionProperty(XmlDocument document, string value, XmlNode node)
        {
            var element = new Property();
            element.defaultValue = value;
            element.description = "Description";
            element.displayName = "Description";
            element.isReadOnly = true;
            element.isRuntime = false;
            element.isVisible = true;
            element.standartKind = PropertyStandartKind.Description;
            element.Type = new Type(TypeValueType.@string);
            node.AppendChild(CreateXmlProperty(document, value, "Standard.Description"));
            return element;
        }


        #endregion

        #region Commands

        /// <summary>
        /// Created on first access to AddNewDeviceCmd, so the constructor's context-menu entry and
        /// any later binding share one command instance.
        /// </summary>
        private RelayCommand addNewDeviceCmd;
        public RelayCommand AddNewDeviceCmd
        {
            get { return addNewDeviceCmd ?? (addNewDeviceCmd = new RelayCommand(AddNewDeviceCmdExecute, AddNewDeviceCmdCanExecute)); }
            private set { addNewDeviceCmd = value; }
        }

        /// <summary>
        /// Ignores the command parameter and adds a device with default settings through
        /// AddNewDevice.
        /// </summary>
        private void AddNewDeviceCmdExecute(object obj)
        {
            AddNewDevice();
        }

        private bool AddNewDeviceCmdCanExecute(object obj)
        {
            return true;
        }

        #endregion
    }
}
