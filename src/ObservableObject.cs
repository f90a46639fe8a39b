/*
 * Base class for change notification. SetProperty stores a new value only when the comparer says
 * it differs, then calls the OnPropertyChanged hook and raises PropertyChanged with the caller's
 * member name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Eltador
{
	public class ObservableObject : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected bool SetProperty<T>(ref T propertyVariable, T value, IEqualityComparer<T> comparer, [CallerMemberName] string propertyName = null)
		{
			// Returns whether a change happened; with the default comparer, assigning an equal
			// value stores nothing and raises nothing.
			bool changed = !comparer.Equals(propertyVariable, value);
			if (changed)
			{
				propertyVariable = value;
				RaisePropertyChanged(propertyName);
			}
			return changed;
		}

		protected bool SetProperty<T>(ref T propertyVariable, T value, [CallerMemberName] string propertyName = null)
		{
			return SetProperty(ref propertyVariable, value, EqualityComparer<T>.Default, propertyName);
		}

		protected void RaisePropertyChanged(string propertyName)
		{
			// The virtual hook runs before subscribers are notified, so a subclass sees the change
			// first.
			OnPropertyChanged(propertyName);
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
		}

		/// <summary>
		/// Calls to this method are omitted unless the calling code is built with DEBUG defined.
		/// </summary>
		[Conditional("DEBUG")]
		public void VerifyPropertyName(string propertyName)
		{
			if (!string.IsNullOrEmpty(propertyName))
			{
				_ = TypeDescriptor.GetProperties(this)[propertyName];
			}
		}
	}
}
