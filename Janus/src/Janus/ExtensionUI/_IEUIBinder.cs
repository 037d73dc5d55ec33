/*
 * The contracts between the definition builders, their runtime elements and the extension that
 * owns them. BindProperty joins an attribute to a device property and files both in the binder.
 */
using System;
using System.Collections.Generic;
using Crestron.RAD.DeviceTypes.ExtensionDevice;

namespace Janus.ExtensionUI
{
	/// <summary>
	/// The tables a Bind pass fills: device properties and the attributes bound to them, by key.
	/// </summary>
	public interface _IEUIBinder
	{
		Dictionary<Type, ClassDefinition> Classes { get; }
		Dictionary<string, List<IEUIAction>> Commands { get; }
		Dictionary<string, PropertyValue> Properties { get; }
		Dictionary<string, List<object>> Attributes { get; }
	}

	/// <summary>
	/// A runtime element that lists objects and so needs the known classes.
	/// </summary>
	public interface IEUIClassHolder
	{
		Dictionary<Type, ClassDefinition> knownClasses { get; set; }
	}

	/// <summary>
	/// A user command a definition can bind.
	/// </summary>
	public interface IEUIAction
	{
	}

	/// <summary>
	/// The extension that owns a definition and holds its device properties.
	/// </summary>
	public interface IEUIExtension
	{
		PropertyValue DefineProperty(string key);
	}

	internal static class _EUIBinderExtensions
	{
		internal static PropertyValue BindProperty(this _IEUIBinder binder, EUIElement owner, string key, object attribute)
		{
			PropertyValue property;
			if (!binder.Properties.TryGetValue(key, out property))
			{
				property = owner.Extension.DefineProperty(key);
				binder.Properties[key] = property;
				binder.Attributes[key] = new List<object>();
			}
			binder.Attributes[key].Add(attribute);
			return property;
		}
	}
}
