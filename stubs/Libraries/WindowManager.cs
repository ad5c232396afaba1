// Stand-in for Caliburn.Micro.IWindowManager and its WindowManager: the WPF half of Caliburn.Micro
// is not served by NuGet. Shows a view model as a modal window; its view comes from a DataTemplate.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = new Window { Content = rootModel, Owner = Application.Current.MainWindow };
            if (settings != null)
            {
                foreach (var setting in settings)
                {
                    var property = typeof(Window).GetProperty(setting.Key);
                    var value = property.PropertyType.IsInstanceOfType(setting.Value)
                        ? setting.Value
                        : Convert.ChangeType(setting.Value, property.PropertyType);
                    property.SetValue(window, value);
                }
            }
            // Without a given size the window takes the size of its view.
            if (double.IsNaN(window.Width) && double.IsNaN(window.Height))
                window.SizeToContent = SizeToContent.WidthAndHeight;
            return window.ShowDialog();
        }
    }
}
