using System.Collections.Generic;
using System.ComponentModel;

namespace Dalmemex.Common.ComponentModel
{
    /// <summary>
    /// Базовый класс объектов, оповещающих об изменении свойств.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary> Устанавливает поле и оповещает, только если значение изменилось. </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
