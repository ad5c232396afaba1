/*
 * Holds one device's link settings and two tag lists. One list is parsed from the file appli.tst
 * in a chosen project folder (IsaTagCollection). The other holds the tags taken into the device
 * (DevTagCollection), which moves in by Import or by drag and drop and refuses a name already
 * present. A device built from XML runs Load, then ParseISaGRAFProject with the MD5 check, and a
 * mismatch or a FileSystemWatcher change puts it in the sync prompt state (MsgType 0, IsChanged
 * true). ApplyChanges then reparses and reconciles the device list, while NotApplyChanges keeps
 * the old lists and re-arms the watcher. Both lists are shown through CollectionViewSource views
 * that add a name filter and a toggling sort.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Common.Wpf;
using Dalmemex.OPC.Common;
using static Dalmemex.OPC.Common.Common;
using Dalmemex.OPC.Configurator.Contracts;
using Dalmemex.OPC.Configurator.Core;
using Dalmemex.OPC.Configurator.Workspace;

namespace Dalmemex.OPC.Configurator.OPC
{
  internal sealed class DeviceViewModel : ValidationViewModelBase, IExplorerItem
  {
    /// <summary>
    /// Static map from DeviceType to the label shown for it, shared by every device and exposed
    /// through DeviceTypeCollection. Only two types have a label, and Load casts the stored number
    /// without a range check, so a DeviceType outside this map can still be set.
    /// </summary>
    private static readonly Dictionary<DeviceType, string> deviceTypeCollection = new Dictionary<DeviceType, string>
                                                                                  {
                                                                                      { DeviceType.OvenCP2, "БЦП2" },
                                                                                      { DeviceType.OvenMK2, "МК2" } 
                                                                                  };
    /// <summary>
    /// Static map from ConnectionType to its display label, exposed through
    /// ConnectionTypeCollection for a picker. UDP is the default chosen by the connectionType
    /// field.
    /// </summary>
    private static readonly Dictionary<ConnectionType, string> connectionTypeCollection = new Dictionary<ConnectionType, string>
                                                                                          {
                                                                                              { ConnectionType.Serial, "Последовательный" },
                                                                                              { ConnectionType.Udp, "UDP" }
                                                                                          };
    /// <summary>
    /// Maps each BaudrateCodeCPU2 code to its rate in bits per second. Load casts the stored byte
    /// to BaudrateCodeCPU2, so the XML holds the code and not the rate: 19200 does not fit in a
    /// byte, so that figure could not be stored directly.
    /// </summary>
    public static readonly Dictionary<BaudrateCodeCPU2, int> bpsBaudrateCollection = new Dictionary<BaudrateCodeCPU2, int>
                                                                                          {
                                                                                              { BaudrateCodeCPU2._110, 110 },
                                                                                              { BaudrateCodeCPU2._150, 150 },
                                                                                              { BaudrateCodeCPU2._300, 300 },
                                                                                              { BaudrateCodeCPU2._600, 600 },
                                                                                              { BaudrateCodeCPU2._1200, 1200 },
                                                                                              { BaudrateCodeCPU2._1800, 1800 },
                                                                                              { BaudrateCodeCPU2._2400, 2400 },
                                                                                              { BaudrateCodeCPU2._4800, 4800 },
                                                                                              { BaudrateCodeCPU2._7200, 7200 },
                                                                                              { BaudrateCodeCPU2._9600, 9600 },
                                                                                              { BaudrateCodeCPU2._14400, 14400 },
                                                                                              { BaudrateCodeCPU2._19200, 19200 },
                                                                                              { BaudrateCodeCPU2._38400, 38400 },
                                                                                              { BaudrateCodeCPU2._57600, 57600 },
                                                                                              { BaudrateCodeCPU2._115200, 115200 }
                                                                                          };

    /// <summary>
    /// One variable read from a data line of appli.tst: its address parsed from hexadecimal, its
    /// name, and the OPC type chosen by the section the line was in. As a struct it is copied into
    /// the lists by value.
    /// </summary>
    private struct IsaVariables
    {
      public IsaVariables(ushort address, string name, TagOPCType opcType)
      {
        Address = address;
        Name = name;
        OPCType = opcType;
      }

      public TagOPCType OPCType;
      public ushort Address;
      public string Name;
    };

    private class ISaGRAFProject
    {
      public string CRC;
      public string Name;
      public string Date;
      public List<IsaVariables> Booleans = new List<IsaVariables>();
      public List<IsaVariables> Analogs = new List<IsaVariables>();
      public List<IsaVariables> Timers = new List<IsaVariables>();
    }

    /// <summary>
    /// Watches appli.tst in the project folder. ParseISaGRAFProject sets its path and filter,
    /// Watcher_Changed turns its events off at the first change, NotApplyChanges or the next
    /// successful parse turns them back on, and RemoveDeviceCmdExecute disposes it.
    /// </summary>
    private FileSystemWatcher watcher;

    /// <summary>
    /// These view sources wrap the two observable collections, so filtering and sorting never
    /// reorder or drop items in the collections themselves. The constructor must create them before
    /// anything reads IsaTagSource or DevTagSource, because those getters dereference them.
    /// </summary>
    private CollectionViewSource isaTagCollectionViewSource;
    private CollectionViewSource devTagCollectionViewSource;

    /// <summary>
    /// Folder that holds this device. RemoveDeviceCmdExecute removes the device from its
    /// ChildItems.
    /// </summary>
    IExplorerFolder parent;

    #region Explorer
    string name = "Устройство";
    public string Name
    {
      get { return name; }
      set { SetField<string>(ref name, value, "Name"); }
    }

    /// <summary>
    /// The constructor fills this list with the single remove-device entry bound to
    /// RemoveDeviceCmd.
    /// </summary>
    public List<Workspace.ContextMenuVM> ConMenuCmdList { get; set; } = new List<Workspace.ContextMenuVM>();

    #endregion

    /// <summary>
    /// Owning server. TagViewType is read through from it on every get.
    /// </summary>
    ServerViewModel serverVM;

    bool isSelected;
    public bool IsSelected
    {
      get { return isSelected; }
      set { SetField<bool>(ref isSelected, value, "IsSelected"); }
    }

    bool isRedunt;
    public bool IsRedunt
    {
      get { return isRedunt; }
      set { SetField<bool>(ref isRedunt, value, "IsRedunt"); }
    }

    #region Свойства
    public Dictionary<DeviceType, string> DeviceTypeCollection
    {
      get { return deviceTypeCollection; }
    }

    DeviceType deviceType;
    public DeviceType DeviceType
    {
      get { return deviceType; }
      set { SetField<DeviceType>(ref deviceType, value, "DeviceType"); }
    }

    public Dictionary<ConnectionType, string> ConnectionTypeCollection
    {
      get { return connectionTypeCollection; }
    }

    ConnectionType connectionType = ConnectionType.Udp;
    public ConnectionType ConnectionType
    {
      get { return connectionType; }
      set { SetField<ConnectionType>(ref connectionType, value, "ConnectionType"); }
    }

    string serialPortName = "COM1";
    public string SerialPortName
    {
      get { return serialPortName; }
      set { SetField<string>(ref serialPortName, value, "SerialPortName"); }
    }

    public Dictionary<BaudrateCodeCPU2, int> BPSBaudrateCollection
    {
      get { return bpsBaudrateCollection; }
    }

    BaudrateCodeCPU2 baudrateCode = BaudrateCodeCPU2._19200;
    public BaudrateCodeCPU2 BaudrateCode
    {
      get { return baudrateCode; }
      set { SetField<BaudrateCodeCPU2>(ref baudrateCode, value, "BaudrateCode"); }
    }

    string udpIpAddress = "192.168.0.111";
    public string UdpIpAddress
    {
      get { return udpIpAddress; }
      set { SetField<string>(ref udpIpAddress, value, "UdpIpAddress"); }
    }

    string udpIpAddress2 = "192.168.0.112";
    public string UdpIpAddress2
    {
      get { return udpIpAddress2; }
      set { SetField<string>(ref udpIpAddress2, value, "UdpIpAddress2"); }
    }

    /// <summary>
    /// Ports are ushort, so Load's Convert.ToUInt16 rejects a stored 65536 with an
    /// OverflowException instead of wrapping it.
    /// </summary>
    ushort udpPort = 5066;
    public ushort UdpPort
    {
      get { return udpPort; }
      set { SetField<ushort>(ref udpPort, value, "UdpPort"); }
    }

    ushort udpPort2 = 5066;
    public ushort UdpPort2
    {
      get { return udpPort2; }
      set { SetField<ushort>(ref udpPort2, value, "UdpPort2"); }
    }

    uint retries = 3;
    public uint Retries
    {
      get { return retries; }
      set { SetField<uint>(ref retries, value, "Retries"); }
    }

    uint waitToRetryMilliseconds = 10;
    public uint WaitToRetryMilliseconds
    {
      get { return waitToRetryMilliseconds; }
      set { SetField<uint>(ref waitToRetryMilliseconds, value, "WaitToRetryMilliseconds"); }
    }

    uint pauseAfterMessage = 0;
    public uint PauseAfterMessage
    {
      get { return pauseAfterMessage; }
      set { SetField<uint>(ref pauseAfterMessage, value, "PauseAfterMessage"); }
    }

    /// <summary>
    /// Byte-sized, so a stored value of 256 makes Convert.ToByte in Load throw instead of
    /// truncating.
    /// </summary>
    byte modbusAddress = 1;
    public byte ModbusAddress
    {
      get { return modbusAddress; }
      set { SetField<byte>(ref modbusAddress, value, "ModbusAddress"); }
    }

    byte modbusAddress2 = 2;
    public byte ModbusAddress2
    {
      get { return modbusAddress2; }
      set { SetField<byte>(ref modbusAddress2, value, "ModbusAddress2"); }
    }

    uint readTimeout = 100;
    public uint ReadTimeout
    {
      get { return readTimeout; }
      set { SetField<uint>(ref readTimeout, value, "ReadTimeout"); }
    }

    /// <summary>
    /// Tags taken into the device. Load fills it from the TagList element, Import and Drop add
    /// copies from IsaTagCollection, and FillDevTagCollection reconciles it after a resync.
    /// </summary>
    public ObservableCollection<TagViewModel> DevTagCollection { get; private set; } = new ObservableCollection<TagViewModel>();
    public ICollectionView DevTagSource
    {
      get { return devTagCollectionViewSource.View; }
    }

    string isagrafProjectPath = string.Empty;
    public string ISaGRAFProjectPath
    {
      get { return isagrafProjectPath; }
      set { SetField<string>(ref isagrafProjectPath, value, "ISaGRAFProjectPath"); }
    }

    /// <summary>
    /// Lowercase hex MD5 of appli.tst as of the last successful parse, used as the baseline for the
    /// check in ParseISaGRAFProject. While it is empty or whitespace, that check never reports a
    /// mismatch.
    /// </summary>
    string isagrafProjectHash = "";
    public string ISaGRAFProjectHash
    {
      get { return isagrafProjectHash; }
      set { SetField<string>(ref isagrafProjectHash, value, "ISaGRAFProjectHash"); }
    }

    string appliName = "ISaGRAF Project Name";
    public string AppliName
    {
      get { return appliName; }
      set { SetField<string>(ref appliName, value, "AppliName"); }
    }

    string appliCRC = "AppliCRC";
    public string AppliCRC
    {
      get { return appliCRC; }
      set { SetField<string>(ref appliCRC, value, "AppliCRC"); }
    }

    string appliDate = "AppliCRC";
    public string AppliDate
    {
      get { return appliDate; }
      set { SetField<string>(ref appliDate, value, "AppliDate"); }
    }

    /// <summary>
    /// True while the project state needs the user: no folder chosen, appli.tst missing, or a
    /// change pending. Only this class sets it.
    /// </summary>
    bool isChanged;
    public bool IsChanged
    {
      get { return isChanged; }
      private set { SetField<bool>(ref isChanged, value, "IsChanged"); }
    }

    /// <summary>
    /// 0 - запрос на синхронизацию, 1 - обычное состояние
    /// </summary>
    int msgType;
    public int MsgType
    {
      get { return msgType; }
      private set { SetField<int>(ref msgType, value, "MsgType"); }
    }

    /// <summary>
    /// Status text shown to the user. A successful parse path clears it to empty.
    /// </summary>
    string waitingMessage = "";
    public string WaitingMessage
    {
      get { return waitingMessage; }
      set { SetField<string>(ref waitingMessage, value, "WaitingMessage"); }
    }

    /// <summary>
    /// Tags parsed from appli.tst. ParseISaGRAFProject clears and refills this list only after
    /// parsing succeeds and the check, when asked for, passes.
    /// </summary>
    public ObservableCollection<TagViewModel> IsaTagCollection { get; private set; } = new ObservableCollection<TagViewModel>();
    public ICollectionView IsaTagSource
    {
      get { return isaTagCollectionViewSource.View; }
    }

    string tagPrefix = string.Empty;
    public string TagPrefix
    {
      get { return tagPrefix; }
      set { SetField<string>(ref tagPrefix, value, "TagPrefix"); }
    }


    /// <summary>
    /// Has no backing field, and this class raises no change notification for it, so its value is
    /// whatever the server reports at the moment of the get.
    /// </summary>
    public int TagViewType
    {
      get { return serverVM.TagViewType; }
    }
    #endregion

    string isaFilterText;
    public string IsaFilterText
    {
      get { return isaFilterText; }
      set
      {
        // The view is refreshed only when SetField reports a change, so assigning the same text
        // again does not re-run the filter over every item.
        if (SetField<string>(ref isaFilterText, value, "IsaFilterText"))
        {
          isaTagCollectionViewSource.View.Refresh();
        }
      }
    }

    string devFilterText;
    public string DevFilterText
    {
      get { return devFilterText; }
      set
      {
        if (SetField<string>(ref devFilterText, value, "DevFilterText"))
        {
          devTagCollectionViewSource.View.Refresh();
        }
      }
    }

    /// <summary>
    /// Parser state for FillISaGRAFProject: the active section (0 none, 1 booleans, 2 analogs, 3
    /// timers, 4 symbols) and the count from the last section header. Being fields, they keep their
    /// last values from one parse to the next.
    /// </summary>
    int sectionId;
    int varCnt;
    /// <summary>
    /// Sort state of the device list. The default direction is Ascending, the enum's zero value, so
    /// a first DevSort("Name") flips it to Descending because the column already matches.
    /// </summary>
    ListSortDirection devSortDirection;
    string devSortColumn = "Name";

    Point startPoint;

    int unselectedTagCount;
    int nonTagItemCount;
    /// <summary>
    /// Sort state of the project list, used by IsaSort and by the sort that ParseISaGRAFProject
    /// applies after each reload.
    /// </summary>
    string isaSortColumn = "Name";
    ListSortDirection isaSortDirection;

    #region Конструктор
    /// <summary>
    /// Starts a device with no project. It wires the watcher, the views and the menu, then sets the
    /// choose-project message with IsChanged true so the user is asked for a folder.
    /// </summary>
    public DeviceViewModel(IExplorerFolder parent, ServerViewModel serverVM)
    {
      ThrowIf.Argument.IsNull(parent, "parent");
      ThrowIf.Argument.IsNull(serverVM, "serverVM");

      this.parent = parent;
      this.serverVM = serverVM;

      // A new FileSystemWatcher has no path and raises no events until EnableRaisingEvents is set,
      // which happens only in ParseISaGRAFProject and NotApplyChanges.
      watcher = new FileSystemWatcher();
      watcher.Changed += Watcher_Changed;

      isaTagCollectionViewSource = new CollectionViewSource { Source = IsaTagCollection };
      isaTagCollectionViewSource.Filter += this.IsaTagCollection_Filter;

      devTagCollectionViewSource = new CollectionViewSource { Source = DevTagCollection };
      devTagCollectionViewSource.Filter += this.DevTagCollection_Filter;

      ConMenuCmdList.Add(new Workspace.ContextMenuVM("Удалить устройство", RemoveDeviceCmd));

      WaitingMessage = "Выберите проект ISaGRAF.";
      MsgType = 1;
      IsChanged = true;
    }

    /// <summary>
    /// Restores a saved device. Load sets the settings and DevTagCollection, then a nonempty path
    /// is parsed with the hash check. On success the state is cleared, a mismatch leaves the sync
    /// prompt set by the parse, and a missing file leaves the parse's error message. In both
    /// failure cases IsaTagCollection stays empty while the saved device tags remain.
    /// </summary>
    public DeviceViewModel(IExplorerFolder parent, XmlNode node, ServerViewModel serverVM)
      : this(parent, serverVM)
    {
      ThrowIf.Argument.IsNull(node, "node");

      Load(node);

      if (!string.IsNullOrWhiteSpace(isagrafProjectPath))
      {
        if (ParseISaGRAFProject(isagrafProjectPath, true))
        {
          IsChanged = false;
          WaitingMessage = "";
          MsgType = 1;
        }
      }
      else
      {
        WaitingMessage = "Выберите проект ISaGRAF.";
        MsgType = 1;
        IsChanged = true;
      }
    }
    #endregion

    #region Обработчики событий
    /// <summary>
    /// Turns events off first, so the several Changed notifications one save can raise produce a
    /// single prompt. The handler only switches the state to the sync prompt and reloads nothing.
    /// Any exception is swallowed by the empty catch.
    /// </summary>
    private void Watcher_Changed(object sender, FileSystemEventArgs e)
    {
      try
      {
        watcher.EnableRaisingEvents = false;
        WaitingMessage = "Изменился проект ISaGRAF. Синхронизировать теги?";
        MsgType = 0;
        IsChanged = true;
      }
      catch
      {
      }
    }

    /// <summary>
    /// Filters the project list by name, case-insensitively, by upper-casing both sides: filter
    /// "lev" keeps "LEVEL_1". Empty text accepts everything, and an item that is not a TagViewModel
    /// is rejected.
    /// </summary>
    private void IsaTagCollection_Filter(object sender, FilterEventArgs e)
    {
      if (string.IsNullOrEmpty(IsaFilterText))
      {
        e.Accepted = true;
        return;
      }

      TagViewModel t = e.Item as TagViewModel;

      if (t == null)
      {
        e.Accepted = false;
        return;
      }

      if (t.Name.ToUpper().Contains(IsaFilterText.ToUpper()))
      {
        e.Accepted = true;
        return;
      }

      e.Accepted = false;
    }

    /// <summary>
    /// Same rule as the project filter, applied to the device list with DevFilterText.
    /// </summary>
    private void DevTagCollection_Filter(object sender, FilterEventArgs e)
    {
      if (string.IsNullOrEmpty(DevFilterText))
      {
        e.Accepted = true;
        return;
      }

      TagViewModel t = e.Item as TagViewModel;

      if (t == null)
      {
        e.Accepted = false;
        return;
      }

      if (t.Name.ToUpper().Contains(DevFilterText.ToUpper()))
      {
        e.Accepted = true;
        return;
      }

      e.Accepted = false;
    }
    #endregion

    #region Методы
    /// <summary>
    /// Reparses without the check, so IsaTagCollection and the stored hash are replaced even if the
    /// file changed. Each parsed tag is then copied into DevTagCollection unless a device tag
    /// already has that exact, case-sensitive name, and one message lists the skipped names.
    /// Returns false, with the parse's message left in place, when appli.tst is missing.
    /// </summary>
    public bool Import(string path)
    {
      if (ParseISaGRAFProject(path, false))
      {
        WaitingMessage = "";
        MsgType = 1;
        IsChanged = false;

        List<TagViewModel> existsTags = new List<TagViewModel>();
        foreach (TagViewModel isaTag in IsaTagCollection)
        {
          bool isExists = false;
          foreach (TagViewModel devTag in DevTagCollection)
          {
            if (isaTag.Name == devTag.Name)
            {
              isExists = true;
              break;
            }
          }

          if (!isExists) // Добавлять
          {
            // A new TagViewModel is built, so the two lists never share an instance and edits on
            // one side do not show on the other.
            TagViewModel addTag = new TagViewModel(isaTag.Name, isaTag.Address, isaTag.IsaType, isaTag.OPCType, isaTag.Description);
            DevTagCollection.Add(addTag);
          }
          else
          {
            existsTags.Add(isaTag);
          }
        }

        if (existsTags.Count > 0)
        {
          StringBuilder strBld = new StringBuilder();

          foreach (TagViewModel existsTag in existsTags)
          {
            strBld.Append(existsTag.Name);
            strBld.Append(", ");
          }
          // Trims the final ", " that the loop leaves: "A, B, " becomes "A, B". The list is known
          // to be nonempty here, so Length is at least 2.
          strBld = strBld.Remove(strBld.Length - 2, 2);

          MessageBox.Show(string.Format("Следующие теги уже имеются в списке:\n{0}", strBld.ToString()),
                          "Информация",
                          MessageBoxButton.OK,
                          MessageBoxImage.Information);
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// The path is the project folder, and appli.tst is looked up inside it. The order is:
    /// existence check, full read and parse, optional hash check, then replacement of
    /// IsaTagCollection, the stored path and hash, and the watcher. An exception from parsing, such
    /// as a bad hex address, propagates before the collection is touched, so the old list stays.
    /// </summary>
    public bool ParseISaGRAFProject(string path, bool withCheck)
    {
      string appliStFile = path + "\\appli.tst";

      if (!File.Exists(appliStFile))
      {
        WaitingMessage = "Не удалось загрузить теги из проекта ISaGRAF.\nНе найден файл '" + appliStFile + "'.\nУкажите папку с проектом ISaGRAF.";
        MsgType = 1;
        IsChanged = true;
        return false;
      }

      ISaGRAFProject isaProject = null;

      // The file is copied whole into memory and its handle closed before parsing. SetLength
      // leaves Position at 0, so the StreamReader in FillISaGRAFProject starts at the first byte.
      using (MemoryStream ms = new MemoryStream())
      {
        using (FileStream fs = File.OpenRead(appliStFile))
        {
          ms.SetLength(fs.Length);
          fs.Read(ms.GetBuffer(), 0, (int)fs.Length);
        }

        isaProject = new ISaGRAFProject();
        FillISaGRAFProject(isaProject, ms);
      }


      if (withCheck)
      {
        // A mismatch means appli.tst changed since the hash was saved. The state is set to the
        // sync prompt (MsgType 0) instead of silently replacing the list. Tags already published
        // stay as they were until ApplyChanges runs. The watcher is pointed at the file, so
        // NotApplyChanges can turn its events on.
        if (!GetMD5HashFromFile(appliStFile).Equals(ISaGRAFProjectHash) && !string.IsNullOrWhiteSpace(ISaGRAFProjectHash))
        {
          WaitingMessage = "Изменился проект ISaGRAF. Синхронизировать теги?";
          MsgType = 0;
          IsChanged = true;
          watcher.Path = path;
          watcher.Filter = "appli.tst";
          return false;
        }
      }

      // The sort and grouping are removed before the refill, so the view is not re-sorted on each
      // Add. The sort is put back once, inside DeferRefresh, at the end.
      IsaTagCollection.Clear();

      isaTagCollectionViewSource.SortDescriptions.Clear();
      isaTagCollectionViewSource.GroupDescriptions.Clear();

      // Header values come from the parse. If the file lacks @ISA_SYMBOLS, #NAME or #DATE, these
      // become null.
      AppliCRC = isaProject.CRC;
      AppliName = isaProject.Name;
      AppliDate = isaProject.Date;

      // Tags are added in section order: booleans, then analogs, then timers, each given the
      // TagIsaType of its section. Every one gets the placeholder description "description".
      foreach (var item in isaProject.Booleans)
      {
        IsaTagCollection.Add(new TagViewModel(item.Name, item.Address, TagIsaType.Boolean, item.OPCType, "description"));
      }

      foreach (var item in isaProject.Analogs)
      {
        IsaTagCollection.Add(new TagViewModel(item.Name, item.Address, TagIsaType.Int, item.OPCType, "description"));
      }

      foreach (var item in isaProject.Timers)
      {
        IsaTagCollection.Add(new TagViewModel(item.Name, item.Address, TagIsaType.Time, item.OPCType, "description"));
      }

      // The new hash becomes the baseline for the next check, so a later load with the check
      // passes until appli.tst changes again.
      ISaGRAFProjectPath = path;
      ISaGRAFProjectHash = GetMD5HashFromFile(appliStFile);

      // Events are turned off before Path and Filter change and back on after. This re-arms a
      // watcher that Watcher_Changed had stopped.
      watcher.EnableRaisingEvents = false;
      watcher.Path = path;
      watcher.Filter = "appli.tst";
      watcher.EnableRaisingEvents = true;

      // The project view is always reset to ascending on isaSortColumn. isaSortDirection keeps its
      // old value, so the next IsaSort on the same column toggles from that stored value and not
      // from the order just shown.
      using (isaTagCollectionViewSource.DeferRefresh())
      {
        isaTagCollectionViewSource.SortDescriptions.Clear();
        SortDescription sortDescription = new SortDescription(isaSortColumn, ListSortDirection.Ascending);
        isaTagCollectionViewSource.SortDescriptions.Add(sortDescription);
      }

      return true;
    }

    private void FillISaGRAFProject(ISaGRAFProject isaProject, Stream stream)
    {
      #region parsing
      using (StreamReader sr = new StreamReader(stream))
      {
        string line = String.Empty;
        while ((line = sr.ReadLine()) != null)
        {
          if (!string.IsNullOrWhiteSpace(line))
          {
            line = line.Replace(" ", "");

            if (line.StartsWith("@"))
            {
              if (line.StartsWith("@BOOLEANS,"))
              {
                line = line.Replace("@BOOLEANS,", "");
                // Convert.ToInt32 throws on a nonnumeric count. A count of 0 leaves sectionId as
                // it was.
                varCnt = Convert.ToInt32(line);
                if (varCnt > 0)
                {
                  sectionId = 1;
                }
              }
              else if (line.StartsWith("@ANALOGS,"))
              {
                line = line.Replace("@ANALOGS,", "");
                varCnt = Convert.ToInt32(line);
                if (varCnt > 0)
                {
                  sectionId = 2;
                }
              }
              else if (line.StartsWith("@TIMERS,"))
              {
                line = line.Replace("@TIMERS,", "");
                varCnt = Convert.ToInt32(line);
                if (varCnt > 0)
                {
                  sectionId = 3;
                }
              }
              else if (line.StartsWith("@ISA_SYMBOLS,"))
              {
                // Everything after the prefix on this header line is kept as the CRC text, and the
                // #NAME and #DATE lines that follow are read under section 4.
                line = line.Replace("@ISA_SYMBOLS,", "");
                isaProject.CRC = line;
                sectionId = 4;
              }
              else
              {
                // Any other header, such as an unknown @ section, sets section 0. No case handles
                // it, so the data lines that follow are ignored.
                sectionId = 0; // Всё остальное
                varCnt = 0;
              }

            }
            else
            {
              switch (sectionId)
              {
                case 1:// Логический
                  {
                    var tagParam = line.Split(',');
                    ushort addr = 0;
                    try
                    {
                      // Drops the first two characters of the first field and reads the rest as
                      // hexadecimal: "0x1A" gives 26. A value above FFFF throws OverflowException,
                      // and the catch rethrows it unchanged to the caller.
                      addr = Convert.ToUInt16(tagParam[0].Remove(0, 2), 16);
                    }
                    catch (Exception)
                    {
                      throw;
                    }
                    // A data line needs at least two comma-separated fields here, or the index
                    // throws IndexOutOfRangeException.
                    var tagName = tagParam[1];
                    var tag = new IsaVariables(addr, tagName, TagOPCType.Bool);
                    isaProject.Booleans.Add(tag);
                  }
                  break;

                case 2:// Аналоговый
                  {
                    var tagParam = line.Split(',');
                    ushort addr = 0;
                    try
                    {
                      addr = Convert.ToUInt16(tagParam[0].Remove(0, 2), 16);
                    }
                    catch (Exception)
                    {
                      throw;
                    }
                    var tagName = tagParam[1];
                    // Analog lines need at least five fields. Only "F" in the fifth selects Float,
                    // and any other text keeps Int.
                    var tagType = tagParam[4];
                    var tagTypeValue = TagOPCType.Int;
                    if (tagType == "F")
                    {
                      tagTypeValue = TagOPCType.Float;
                    }
                    var tag = new IsaVariables(addr, tagName, tagTypeValue);
                    isaProject.Analogs.Add(tag);
                  }
                  break;

                case 3:
                  {
                    var tagParam = line.Split(',');
                    ushort addr = 0;
                    try
                    {
                      addr = Convert.ToUInt16(tagParam[0].Remove(0, 2), 16);
                    }
                    catch (Exception)
                    {
                      throw;
                    }
                    var tagName = tagParam[1];
                    // Entries in this section are added to isaProject.Timers with Int as their
                    // OPC type, so they are listed as TagIsaType.Time.
                    var tag = new IsaVariables(addr, tagName, TagOPCType.Int);
                    isaProject.Timers.Add(tag);
                  }
                  break;

                case 4:// Прочее
                  {
                    var tagParam = line.Split(',');
                    // Case-insensitive, so "#name,PLANT" also sets Name. The value is the second
                    // field, with its spaces already removed.
                    if (tagParam[0].Equals("#NAME", StringComparison.CurrentCultureIgnoreCase))
                    {
                      isaProject.Name = tagParam[1];
                    }
                    if (tagParam[0].Equals("#DATE", StringComparison.CurrentCultureIgnoreCase))
                    {
                      isaProject.Date = tagParam[1];
                    }
                  }
                  break;
              }
            }
          }
        }
      }
      #endregion
    }

    /// <summary>
    /// Clicking the current column flips the direction, and a new column starts ascending. For
    /// example Name ascending, then Name gives descending, then Address gives Address ascending.
    /// The parameter is used as a property path of TagViewModel.
    /// </summary>
    public void DevSort(object parameter)
    {
      string sortBy = parameter as string;

      if (devSortColumn == sortBy)
        devSortDirection = (ListSortDirection.Ascending == devSortDirection ? ListSortDirection.Descending : ListSortDirection.Ascending);
      else
      {
        devSortColumn = sortBy;
        devSortDirection = ListSortDirection.Ascending;
      }

      using (devTagCollectionViewSource.DeferRefresh())
      {
        devTagCollectionViewSource.SortDescriptions.Clear();
        SortDescription sortDescription = new SortDescription(devSortColumn, devSortDirection);
        devTagCollectionViewSource.SortDescriptions.Add(sortDescription);
      }
    }

    /// <summary>
    /// The chosen folder is stored before parsing, so it stays set even if appli.tst is missing
    /// there.
    /// </summary>
    public void BrowsePath()
    {
      using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
      {
        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          this.ISaGRAFProjectPath = dialog.SelectedPath;

          bool withCheck = false;
          // Any chosen folder is a nonempty path, so the hash check runs here. With a hash from an
          // earlier project stored, a new folder's file will not match, and the call ends in the
          // sync prompt until ApplyChanges loads it.
          if(ISaGRAFProjectPath != string.Empty)
          {
            withCheck = true;
          }

          if (ParseISaGRAFProject(ISaGRAFProjectPath, withCheck))
          {
            IsChanged = false;
            WaitingMessage = "";
          }
        }
      }
    }

    /// <summary>
    /// Событие захвата мышкой. Эмулирует вставку перетаскиванием
    /// </summary>
    public void PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // Hit-tests each row to find the one under the pointer. The result is -1 over headers or
      // empty space, and then no drag starts.
      int currentIndex = GetCurrentIndex(sender, e.GetPosition);

      if (currentIndex < 0)
      {
        return;
      }

      List<TagViewModel> selectedTagList = new List<TagViewModel>();
      ListView listView = sender as ListView;
      if (listView.SelectedItems.Count == 0)
      {
        return;
      }

      // Walks the filtered, sorted view, not IsaTagCollection, so a selected tag hidden by the
      // filter is not dragged and the dragged list follows view order.
      foreach (var item in IsaTagSource)
      {
        if (!(item is TagViewModel))
        {
          nonTagItemCount++;
        }

        if ((item as TagViewModel).IsSelected)
        {
          selectedTagList.Add(item as TagViewModel);
        }
        else
        {
          unselectedTagCount++;
        }
      }

      // A drag starts only when the pressed row is already selected. Pressing an unselected row
      // returns and leaves the normal selection behavior alone. The "TagViewModelList" key must
      // match the one checked in DragEnter and Drop.
      TagViewModel selectedItem = listView.Items[currentIndex] as TagViewModel;

      if (!selectedTagList.Contains(selectedItem))
        return;

      DataObject dragData = new DataObject("TagViewModelList", selectedTagList);
      // DoDragDrop blocks until the drop ends, and it offers Copy only, so the project list keeps
      // its tags.
      DragDrop.DoDragDrop(listView, dragData, DragDropEffects.Copy);
    }

    /// <summary>
    /// Returns null until the ListView has generated its row containers, and for rows that have no
    /// container. IsMouseOverTarget treats null as a miss.
    /// </summary>
    private ListViewItem GetListViewItem(object sender, int index)
    {
      ListView listView = sender as ListView;

      if (listView.ItemContainerGenerator.Status !=
             System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
      {
        return null;
      }

      return listView.ItemContainerGenerator.
                      ContainerFromIndex(index) as ListViewItem;
    }

    /// <summary>
    /// Linear scan from the top, returning the first row whose bounds hold the pointer, or -1.
    /// </summary>
    private int GetCurrentIndex(object sender, GetPositionDelegate getPosition)
    {
      ListView listView = sender as ListView;

      int index = -1;

      for (int i = 0; i < listView.Items.Count; ++i)
      {
        ListViewItem item = GetListViewItem(sender, i);

        if (IsMouseOverTarget(item, getPosition))
        {
          index = i;
          break;
        }
      }
      return index;
    }

    /// <summary>
    /// Both the bounds and the pointer are taken in the target's own coordinates, so they can be
    /// compared directly. GetDescendantBounds covers everything the row draws.
    /// </summary>
    private bool IsMouseOverTarget(Visual target, GetPositionDelegate getPosition)
    {
      if (target == null)
        return false;

      Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
      Point mousePos = getPosition((IInputElement)target);
      return bounds.Contains(mousePos);
    }
    public void MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
    }

    /// <summary>
    /// True when the left button is down and the pointer has moved from startPoint by more than the
    /// system drag threshold on either axis.
    /// </summary>
    private bool ShouldStartDrag(System.Windows.Input.MouseEventArgs e)
    {
      Point point = e.GetPosition(null);
      Vector diff = this.startPoint - point;

      return (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed &&
        (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
          Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance));
    }

    /// <summary>
    /// Walks up the visual tree, starting with current itself, and returns the first element of
    /// type T, or null at the root.
    /// </summary>
    private static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
    {
      do
      {
        if (current is T)
        {
          return (T)current;
        }
        current = VisualTreeHelper.GetParent(current);
      }
      while (current != null);
      return null;
    }

    /// <summary>
    /// Refuses any drag without the "TagViewModelList" format. Otherwise Effects is left as
    /// offered, which is Copy.
    /// </summary>
    public void DragEnter(object sender, System.Windows.DragEventArgs e)
    {
      if (!e.Data.GetDataPresent("TagViewModelList"))
      {
        e.Effects = DragDropEffects.None;
      }
    }

    /// <summary>
    /// Uses the same merge as Import: each dropped tag is copied in unless a device tag has the
    /// same name, and the skipped names are reported in one message. The device sort is then
    /// applied again.
    /// </summary>
    public void Drop(object sender, System.Windows.DragEventArgs e)
    {
      List<TagViewModel> errorTagList = new List<TagViewModel>();

      if (e.Data.GetDataPresent("TagViewModelList"))
      {
        List<TagViewModel> dropTagList = (e.Data.GetData("TagViewModelList") as List<TagViewModel>);
        foreach (var item in dropTagList)
        {
          bool isExists = false;
          foreach (var tag in DevTagCollection)
          {
            if (item.Name == tag.Name)
            {
              isExists = true;
              break;
            }
          }

          if (!isExists) // Добавлять
          {
            TagViewModel addTag = new TagViewModel(item.Name, item.Address, item.IsaType, item.OPCType, item.Description);
            DevTagCollection.Add(addTag);
          }
          else
          {
            errorTagList.Add(item);
          }
        }

        using (this.devTagCollectionViewSource.DeferRefresh())
        {
          this.devTagCollectionViewSource.SortDescriptions.Clear();
          SortDescription sortDescription = new SortDescription(devSortColumn, devSortDirection);
          devTagCollectionViewSource.SortDescriptions.Add(sortDescription);
        }

        if (errorTagList.Count > 0)
        {
          StringBuilder strBld = new StringBuilder();

          foreach (var errorTag in errorTagList)
          {
            strBld.Append(errorTag.Name);
            strBld.Append(", ");
          }
          strBld = strBld.Remove(strBld.Length - 2, 2);

          MessageBox.Show(string.Format("Следующие теги уже имеются в списке:\n{0}", strBld.ToString()),
                          "Информация",
                          MessageBoxButton.OK,
                          MessageBoxImage.Information);
        }
      }
    }

    /// <summary>
    /// Удалить выбранные теги из списка заведённых тегов
    /// </summary>
    public void RemoveSelectedTags()
    {
      // Selected tags are gathered first and removed afterward, because removing from an
      // ObservableCollection inside its own foreach throws InvalidOperationException.
      List<TagViewModel> remList = new List<TagViewModel>();
      foreach (TagViewModel t in DevTagCollection)
      {
        if (t.IsSelected)
        {
          remList.Add(t);
        }
      }

      foreach (TagViewModel r in remList)
      {
        DevTagCollection.Remove(r);
      }
    }

    /// <summary>
    /// Удалить все теги из списка заведённых тегов
    /// </summary>
    public void RemoveAllTags()
    {
      // Clears the whole device list at once.
      DevTagCollection.Clear();
    }
    #endregion

    #region Команда удалить устройство
    private RelayCommand removeDeviceCmd;
    /// <summary>
    /// Created lazily on first get, and the same instance is returned after that. The constructor
    /// reads this getter for the context menu.
    /// </summary>
    public RelayCommand RemoveDeviceCmd
    {
      get
      {
        if (removeDeviceCmd == null)
        {
          removeDeviceCmd = new RelayCommand(RemoveDeviceCmdExecute);
        }

        return removeDeviceCmd;
      }
      private set
      {
        removeDeviceCmd = value;
      }
    }

    /// <summary>
    /// Removes the device from its folder, releases its file watcher and clears the explorer
    /// selection, so no view stays bound to the removed device.
    /// </summary>
    private void RemoveDeviceCmdExecute(object value)
    {
      this.parent.ChildItems.Remove(this);
      watcher.Dispose();

      IShell shell = ShellBootstrapper.Container.GetInstance<IShell>();
      if (shell != null)
      {
        shell.ExplorerSelectedItem = null;
      }
    }
    #endregion

    #region Команда Удалить все выбранные теги из списка заведённых тегов
    private RelayCommand removeSelectedTagsCmd;
    /// <summary>
    /// Команда удалить выбранные теги из списка заведённых тегов
    /// </summary>
    public RelayCommand RemoveSelectedTagsCmd
    {
      get
      {
        if (removeSelectedTagsCmd == null)
        {
          removeSelectedTagsCmd = new RelayCommand(RemoveSelectedTagsCmdExecute, RemoveSelectedTagsCmdCanExecute);
        }

        return removeSelectedTagsCmd;
      }
      private set
      {
        removeSelectedTagsCmd = value;
      }
    }

    /// <summary>
    /// Удалить выбранные теги
    /// </summary>
    private void RemoveSelectedTagsCmdExecute(object obj)
    {
      RemoveSelectedTags();
    }

    /// <summary>
    /// Enabled when at least one device tag is selected, returning at the first one found.
    /// </summary>
    private bool RemoveSelectedTagsCmdCanExecute(object obj)
    {
      foreach (TagViewModel t in DevTagCollection)
      {
        if (t.IsSelected)
        {
          return true;
        }
      }
      return false;
    }
    #endregion

    #region Команда Удалить все были в списке заведённых тегов
    private RelayCommand removeAllTagsCmd;
    public RelayCommand RemoveAllTagsCmd
    {
      get
      {
        if (removeAllTagsCmd == null)
        {
          removeAllTagsCmd = new RelayCommand(RemoveAllTagsCmdExecute, RemoveAllTagsCmdCanExecute);
        }

        return removeAllTagsCmd;
      }
      private set
      {
        removeAllTagsCmd = value;
      }
    }

    private void RemoveAllTagsCmdExecute(object obj)
    {
      RemoveAllTags();
    }

    /// <summary>
    /// Enabled while the device list has any tag.
    /// </summary>
    private bool RemoveAllTagsCmdCanExecute(object obj)
    {
      return DevTagCollection.Count > 0;
    }
    #endregion

    #region Обработчик сортировки списка заведённых тегов
    private RelayCommand devSortCmd;
    public RelayCommand DevSortCmd
    {
      get
      {
        if (devSortCmd == null)
        {
          devSortCmd = new RelayCommand(DevSortCmdExecute);
        }

        return devSortCmd;
      }
      private set
      {
        devSortCmd = value;
      }
    }

    private void DevSortCmdExecute(object obj)
    {
      DevSort(obj);
    }
    #endregion

    #region Команда изменения сортировки списка тегов проекта isagraf
    private RelayCommand isaSortCmd;
    public RelayCommand IsaSortCmd
    {
      get
      {
        if (isaSortCmd == null)
        {
          isaSortCmd = new RelayCommand(IsaSortCmdExecute);
        }

        return isaSortCmd;
      }
      private set
      {
        isaSortCmd = value;
      }
    }

    private void IsaSortCmdExecute(object obj)
    {
      IsaSort(obj);
    }

    /// <summary>
    /// Same toggle rule as DevSort, applied to the project list: the same column flips the
    /// direction, and a new column starts ascending.
    /// </summary>
    public void IsaSort(object parameter)
    {
      string sortBy = parameter as string;

      if (isaSortColumn == sortBy)
        isaSortDirection = (ListSortDirection.Ascending == isaSortDirection ? ListSortDirection.Descending : ListSortDirection.Ascending);
      else
      {
        isaSortColumn = sortBy;
        isaSortDirection = ListSortDirection.Ascending;
      }

      using (isaTagCollectionViewSource.DeferRefresh())
      {
        isaTagCollectionViewSource.SortDescriptions.Clear();
        SortDescription sortDescription = new SortDescription(isaSortColumn, isaSortDirection);
        isaTagCollectionViewSource.SortDescriptions.Add(sortDescription);
      }
    }
    #endregion

    /// <summary>
    /// Dismisses the sync prompt and keeps both lists as they are. The stored hash stays old, so a
    /// later load with the check prompts again. MsgType is left at its current value. Turning
    /// events back on lets the next change to appli.tst prompt again.
    /// </summary>
    public void NotApplyChanges()
    {
      IsChanged = false;
      WaitingMessage = "";
      watcher.EnableRaisingEvents = true;
    }

    /// <summary>
    /// Заполнить список тегов,  если тег уже был добавлен то обновить его свойства,  если тега нет то удалить его
    /// </summary>
    private void FillDevTagCollection()
    {
      // First pass: device tags whose names no longer exist in the reparsed project are collected,
      // then removed.
      List<TagViewModel> remList = new List<TagViewModel>();
      foreach (var t in DevTagCollection)
      {
        bool isExists = false;
        foreach (var td in IsaTagCollection)
        {
          if (t.Name == td.Name)
          {
            isExists = true;
            break;
          }
        }
        if (!isExists)
        {
          remList.Add(t);
        }
      }

      foreach (var r in remList)
      {
        DevTagCollection.Remove(r);
      }

      // Заполняем список заведённых тегов, если тег уже был добавлен,  то обновляем его свойства
      foreach (var td in IsaTagCollection)
      {
        foreach (var t in DevTagCollection)
        {
          if (td.Name == t.Name)
          {
            t.Address = td.Address;
            t.IsaType = td.IsaType;
            t.OPCType = td.OPCType;
            t.Description = td.Description;
            break;
          }
        }
      }
    }

    /// <summary>
    /// Применить изменения
    /// </summary>
    public void ApplyChanges()
    {
      // Reparses without the check, which also refreshes the stored hash and re-arms the watcher.
      // FillDevTagCollection then matches DevTagCollection to the new list. Nothing is done when
      // IsChanged is false, or when the reparse fails: its message stays and the published tags
      // are kept.
      if (IsChanged && ParseISaGRAFProject(ISaGRAFProjectPath, false))
      {
        IsChanged = false;
        WaitingMessage = "";
        FillDevTagCollection();
      }
    }
    public static string GetMD5HashFromFile(string fileName)
    {
      // File.OpenRead throws if the file is missing. Callers only reach here after File.Exists has
      // passed. The file is opened for reading only, as ParseISaGRAFProject opens it.
      byte[] retVal;
      using (FileStream file = File.OpenRead(fileName))
      {
        MD5 md5 = new MD5CryptoServiceProvider();
        retVal = md5.ComputeHash(file);
      }

      // Each byte becomes two lowercase hex digits, so the 16-byte digest gives 32 characters. It
      // is compared to the stored hash with Equals, which is case-sensitive.
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < retVal.Length; i++)
      {
        sb.Append(retVal[i].ToString("x2"));
      }
      return sb.ToString();
    }

    /// <summary>
    /// Fills the settings from child elements by name. The XmlNode indexer returns null for a
    /// missing element, so every element read here except TagPrefix and TagList must exist or
    /// InnerText throws NullReferenceException. Enum values are cast without range checks. Setting
    /// ISaGRAFProjectPath here parses nothing, because the constructor does that afterward.
    /// </summary>
    private void Load(XmlNode node)
    {
      ISaGRAFProjectPath = node["ISaGRAFProjectPath"].InnerText;
      ISaGRAFProjectHash = node["ISaGRAFProjectHash"].InnerText;
      Name = node["Name"].InnerText;
      BaudrateCode = (BaudrateCodeCPU2)Convert.ToByte(node["BaudrateCode"].InnerText);
      ConnectionType = (ConnectionType)Convert.ToInt32(node["ConnectionType"].InnerText);
      DeviceType = (DeviceType)Convert.ToInt32(node["DeviceType"].InnerText);
      IsRedunt = Convert.ToBoolean(node["IsRedunt"].InnerText);
      ModbusAddress = Convert.ToByte(node["ModbusAddress"].InnerText);
      ModbusAddress2 = Convert.ToByte(node["ModbusAddress2"].InnerText);
      PauseAfterMessage = Convert.ToUInt32(node["PauseAfterMessage"].InnerText);
      ReadTimeout = Convert.ToUInt32(node["ReadTimeout"].InnerText);
      Retries = Convert.ToUInt32(node["Retries"].InnerText);
      SerialPortName = node["SerialPortName"].InnerText;
      UdpIpAddress = node["UdpIpAddress"].InnerText;
      UdpIpAddress2 = node["UdpIpAddress2"].InnerText;
      UdpPort = Convert.ToUInt16(node["UdpPort"].InnerText);
      UdpPort2 = Convert.ToUInt16(node["UdpPort2"].InnerText);
      WaitToRetryMilliseconds = Convert.ToUInt32(node["WaitToRetryMilliseconds"].InnerText);

      // TagPrefix may be absent from the XML. The exception from the missing element is caught,
      // and the prefix falls back to empty.
      try
      {
        TagPrefix = node["TagPrefix"].InnerText;
      }
      catch (Exception)
      {
        TagPrefix = String.Empty;
      }
      var tagListNode = node.SelectSingleNode("TagList");
      if (tagListNode != null)
      {
        // Each child of TagList is read as one tag and needs Name, Address, IsaType, OPCType and
        // Description. Address must fit in a ushort, and both type codes must fit in a byte.
        foreach (XmlNode tag in tagListNode)
        {
          var name = tag["Name"].InnerText;
          var address = Convert.ToUInt16(tag["Address"].InnerText);
          var isaType = (TagIsaType)Convert.ToByte(tag["IsaType"].InnerText);
          var opcType = (TagOPCType)Convert.ToByte(tag["OPCType"].InnerText);
          var description = tag["Description"].InnerText;
          var t = new TagViewModel(name, address, isaType, opcType, description);
          DevTagCollection.Add(t);
        }
      }
    }
  }
}
