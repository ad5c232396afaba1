/*
 * Code-behind of the device editor. Each button click, and each mouse and drag event on the tag
 * lists, is forwarded unchanged to the DeviceViewModel held as DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dalmemex.OPC.Configurator.OPC
{
    /// <summary>
    /// Редактор устройства: настройки связи, проект ISaGRAF и списки тегов.
    /// </summary>
    public partial class DeviceView : UserControl
    {
        public DeviceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext is cast on every call, so any other DataContext makes the handlers throw.
        /// </summary>
        private DeviceViewModel Device
        {
            get { return (DeviceViewModel)DataContext; }
        }

        private void BrowsePath_Click(object sender, RoutedEventArgs e) { Device.BrowsePath(); }

        private void ApplyChanges_Click(object sender, RoutedEventArgs e) { Device.ApplyChanges(); }

        private void NotApplyChanges_Click(object sender, RoutedEventArgs e) { Device.NotApplyChanges(); }

        /// <summary>
        /// Sender and event args are passed on unchanged, so the model itself reads the source list
        /// and pointer position for the drag from the ISaGRAF tag list.
        /// </summary>
        private void IsaTags_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) { Device.PreviewMouseLeftButtonDown(sender, e); }

        /// <summary>
        /// Drag-enter and drop on the device tag list also go to the model, which decides what the
        /// drop accepts and adds.
        /// </summary>
        private void DevTags_DragEnter(object sender, DragEventArgs e) { Device.DragEnter(sender, e); }

        private void DevTags_Drop(object sender, DragEventArgs e) { Device.Drop(sender, e); }
    }
}
