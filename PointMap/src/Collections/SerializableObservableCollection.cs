using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace PointMap.Collections
{
	[Serializable]
	public class SerializableObservableCollection<T> : ObservableCollection<T>, INotifyPropertyChanged
	{
		/// <summary>
		/// Keeps PropertyChanged subscribers out of serialized data. After deserialization this is
		/// null until handlers subscribe again.
		/// </summary>
		[NonSerialized]
		private PropertyChangedEventHandler _propertyChangedEventHandler;

		/// <summary>
		/// The field-like override gets its own backing field, which can be excluded from
		/// serialization.
		/// </summary>
		[field: NonSerialized]
		public override event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// Explicit implementation routes interface subscriptions to the non-serialized field
		/// instead of the base event.
		/// </summary>
		event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
		{
			add => _propertyChangedEventHandler = Delegate.Combine(_propertyChangedEventHandler, value) as PropertyChangedEventHandler;
			remove => _propertyChangedEventHandler = Delegate.Remove(_propertyChangedEventHandler, value) as PropertyChangedEventHandler;
		}

		/// <summary>
		/// Fire off collection changed event
		/// </summary>
		/// <param name="e"></param>
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// ReSharper disable once UseNullPropagation
			if (CollectionChanged != null)
				CollectionChanged(this, e);
		}

		/// <summary>
		/// Fire off property changed event
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			_propertyChangedEventHandler?.Invoke(this, e);
		}
	}
}
