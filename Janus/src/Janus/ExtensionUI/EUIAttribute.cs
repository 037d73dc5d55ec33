/*
 * The value of a runtime element's attribute. From the XML, "{key}" binds it to the device
 * property key, a literal sets it, and no attribute keeps the default. Assigning a plain value
 * writes it into the same object, bound property included, through the implicit conversions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Crestron.RAD.DeviceTypes.ExtensionDevice;

namespace Janus.ExtensionUI
{
	public class EUIAttribute<T>
	{
		private static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(EUIAttribute<T>).Name);
		private T _value;
		protected PropertyValue _property;

		public EUIAttribute()
		{
		}

		public EUIAttribute(T value)
		{
			_value = value;
		}

		/// <summary>
		/// The bound property's value, or the attribute's own when unbound. A bound property that
		/// was never written gives the type's default.
		/// </summary>
		public T Current
		{
			get {
				if (_property == null)
					return _value;
				object value = _property.Value;
				return value == null ? default(T) : (T)value;
			}
		}

		internal void set(T value)
		{
			if (_property != null)
				_property.Value = value;
			else
				_value = value;
		}

		/// <summary>
		/// Copies another attribute's value in, as when a plain value is assigned.
		/// </summary>
		internal void assign(EUIAttribute<T> from)
		{
			set(from == null ? default(T) : from.Current);
		}

		public void bind(EUIElement owner, _IEUIBinder binder, string attrName, string xmlValue)
		{
			if (xmlValue == null)
				return;
			if (xmlValue.StartsWith("{") && xmlValue.EndsWith("}"))
			{
				PropertyValue previous = _property;
				_property = binder.BindProperty(owner, xmlValue.Substring(1, xmlValue.Length - 2), this);
				DBG.v(string.Format("{0} bound to {1}", attrName, _property.Key));
				onBound(previous);
			}
			else
			{
				_value = (T)Convert.ChangeType(xmlValue, typeof(T), CultureInfo.InvariantCulture);
			}
		}

		protected virtual void onBound(PropertyValue previous)
		{
		}

		public override string ToString()
		{
			return Convert.ToString(Current, CultureInfo.InvariantCulture);
		}

		public static implicit operator T(EUIAttribute<T> attribute)
		{
			return attribute == null ? default(T) : attribute.Current;
		}

		public static implicit operator EUIAttribute<T>(T value)
		{
			return new EUIAttribute<T>(value);
		}
	}

	public class EUIValueChangedEventArgs<T> : EventArgs
	{
		public T Value { get; private set; }

		public EUIValueChangedEventArgs(T value)
		{
			Value = value;
		}
	}

	/// <summary>
	/// A value the user can change through the host. The user's value is held within the range
	/// SetMinMax gives, written to the property, and raised through OnChanged.
	/// </summary>
	public class EUIValueAttribute<T> : EUIAttribute<T>
	{
		private bool _hasRange;
		private T _min;
		private T _max;

		public event EventHandler<EUIValueChangedEventArgs<T>> OnChanged;

		public EUIValueAttribute()
		{
		}

		public EUIValueAttribute(T value) : base(value)
		{
		}

		public void SetMinMax(T min, T max)
		{
			_min = min;
			_max = max;
			_hasRange = true;
		}

		protected override void onBound(PropertyValue previous)
		{
			if (previous != null)
				previous.UserChanged -= userChanged;
			_property.UserChanged += userChanged;
		}

		private void userChanged(object userValue)
		{
			T value = (T)Convert.ChangeType(userValue, typeof(T), CultureInfo.InvariantCulture);
			if (_hasRange && Comparer<T>.Default.Compare(value, _min) < 0)
				value = _min;
			if (_hasRange && Comparer<T>.Default.Compare(value, _max) > 0)
				value = _max;
			set(value);
			if (OnChanged != null)
				OnChanged(this, new EUIValueChangedEventArgs<T>(value));
		}

		public static implicit operator EUIValueAttribute<T>(T value)
		{
			return new EUIValueAttribute<T>(value);
		}
	}
}
