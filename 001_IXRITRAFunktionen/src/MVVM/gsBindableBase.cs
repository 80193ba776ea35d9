using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IXRITRA.Funktionen.MVVM
{
    /// <summary>
    /// Implementiert die <see cref="INotifyPropertyChanged"/> Schnittstelle für MVVM
    /// </summary>
    [Serializable]
    public abstract class gsBindableBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Tritt auf, wenn sich bei <see cref="INotifyPropertyChanged"/> der Wert der Eigenschaft ändert.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tritt nach einer Änderungs des Objektes auf
        /// </summary>
        public event Action OnChanged;

        /// <summary>
        /// setzt den Wert und löst bei einer Änderung PropertyChanged aus
        /// </summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // The comparison uses object.Equals, so reference types compare through their Equals
            // override. An equal value raises nothing and returns false.
            if (Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// setzt den Wert, ruft onChanged auf und löst bei einer Änderung PropertyChanged aus
        /// </summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value)) return false;
            storage = value;
            // onChanged runs after the field is set and before PropertyChanged, so handlers
            // already see its side effects.
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Löst <see cref="PropertyChanged"/> aus
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Every notification goes through OnPropertyChanged, so OnChanged fires with each
            // PropertyChanged.
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #region Lazy Load Bindable
        private Dictionary<string, object> _dictData = new Dictionary<string, object>();

        /// <summary>
        /// speichert den Wert und löst PropertyChanged aus
        /// </summary>
        public void SetValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            // Unlike SetProperty, this always raises PropertyChanged, even for an unchanged value.
            // A null propertyName makes the dictionary throw.
            if (_dictData.ContainsKey(propertyName))
            {
                _dictData[propertyName] = value;
            }
            else
            {
                _dictData.Add(propertyName, value);
            }

            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// liest den gespeicherten Wert
        /// </summary>
        public T GetValue<T>([CallerMemberName] string propertyName = null)
        {
            if (_dictData.TryGetValue(propertyName, out var data))
            {
                // The cast throws if the value was stored as a different type, for example int
                // read as long. A property that was never set returns default(T).
                return (T)data;
            }

            return default;
        }

        #endregion


        /// <summary>
        /// löst PropertyChanged und OnChanged aus
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            // PropertyChanged handlers run before OnChanged.
            PropertyChanged?.Invoke(this, args);
            OnChanged?.Invoke();
        }

    }
}
