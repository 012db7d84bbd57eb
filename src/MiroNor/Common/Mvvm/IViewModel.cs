/*
 * Declares a view model that reports property changes and sets fields by reference.
 */
using System.ComponentModel;

namespace MiroNor.Common.Mvvm
{
    public interface IViewModel : INotifyPropertyChanged
    {
        void Set<T>(ref T field, T newValue = default(T), bool broadcast = false, string propertyName = null);
    }
}
