using System;

namespace IXRITRA.Funktionen.MVVM
{
	/// <summary>
	/// kombinierbare Spezialversion von <see cref="EventArgs"/> für <see cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/>
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class GsBindableValueChangedEventArgs<T> : EventArgs
	{
		/// <summary>
		/// Neuer Wert
		/// </summary>
		public T NewValue { get; }

		/// <summary>
		/// Erstellt eine neue <see cref="GsBindableValueChangedEventArgs{T}"/> Instanz
		/// </summary>
		/// <param name="newValue"></param>
		public GsBindableValueChangedEventArgs(T newValue)
		{
			// NewValue cannot be changed after construction.
			NewValue = newValue;
		}
	}
}
