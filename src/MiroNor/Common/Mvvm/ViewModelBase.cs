using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MiroNor.Common.Mvvm
{
    /// <summary>
    /// The base of the view models: property change notification, and syncing and resetting of the shown data.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Loads the data the view model shows.
        /// </summary>
        public virtual Task SyncAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Forgets the data the view model shows (e.g. when another user signed in).
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Sets the field and raises <see cref="PropertyChanged"/> when the value changed; returns whether it did.
        /// </summary>
        protected bool Set<T>(ref T field, T newValue, bool broadcast = false, [CallerMemberName] string propertyName = null)
        {
            // This uses the default comparer, so reference types without an Equals override
            // compare by reference. An equal value raises nothing and returns false.
            if (EqualityComparer<T>.Default.Equals(field, newValue))
                return false;

            field = newValue;
            // The field is stored before the event, so handlers read the new value.
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // A null name, as in a direct call with null, is taken by WPF bindings as all
            // properties changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
