using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Caliburn.Micro;

namespace Dalmemex.Common.Wpf
{
    /// <summary>
    /// Базовый класс моделей представления.
    /// </summary>
    public abstract class ViewModelBase : PropertyChangedBase, IDisposable
    {
        /// <summary> Устанавливает поле и оповещает, только если значение изменилось. </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            NotifyOfPropertyChange(propertyName);
            return true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// Базовый класс моделей представления с проверкой вводимых данных.
    /// </summary>
    public abstract class ValidationViewModelBase : ViewModelBase
    {
    }
}
