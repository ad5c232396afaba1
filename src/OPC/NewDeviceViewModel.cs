/*
 * Holds the project folder for a new device and decides whether a device can be added. The folder
 * starts at the user's Personal folder and can be replaced through a folder-browser dialog.
 */
using System;
using Dalmemex.Common.Wpf;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;

namespace Dalmemex.OPC.Configurator.OPC
{
    sealed class NewDeviceViewModel : ValidationViewModelBase
    {
        private string projectPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        public string ProjectDirectory 
        {
            get { return projectPath; }
            set 
            { 
                // CanAddNewDevice is re-announced only when SetField returns true, because its
                // value is derived from ProjectDirectory.
                if(SetField(ref projectPath, value, "ProjectDirectory"))
                    NotifyOfPropertyChange("CanAddNewDevice");
            }
        }
        public bool CanAddNewDevice
        {
            get
            {
                // Null, empty or whitespace-only paths such as "   " disable adding.
                if (string.IsNullOrWhiteSpace(ProjectDirectory))
                    return false;

                return true;
            }
        }

        public NewDeviceViewModel()
        {
        }

        public void BrowsePath()
        {
            FolderBrowserDialog folder = new FolderBrowserDialog()
            {
                Description = "Выберите расположение проекта",
                ShowNewFolderButton = false
            };

            // Cancelling leaves the path as it was. Assigning through the property, not the field,
            // raises the change notifications.
            if (folder.ShowDialog() == DialogResult.OK)
                ProjectDirectory = folder.SelectedPath;
        }

        public void AddNewDevice()
        {
        }
    }
}
