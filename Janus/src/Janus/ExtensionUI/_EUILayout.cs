/*
 * The builders for the definition's children: layouts with their items, sub-headers, sliders,
 * the tile, the version and the alerts. Each creates its runtime element, and a layout
 * initialises and binds its items in the same order as the definition does its layouts.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Janus.ExtensionUI
{
	public class _EUILayout : _EUIControl
	{
		protected const string TITLE_ATTR = "title";
		[XmlAttribute(TITLE_ATTR)] public string title;
		/// <summary>
		/// Each item's element name picks its type. "segmentedslider_int" is what a
		/// "@valuetype int" comment makes of "segmentedslider".
		/// </summary>
		[XmlElement("subheader", typeof(_EUISubHeader))
				, XmlElement("segmentedslider_int", typeof(_EUISegmentedSlider<int>))] public _EUILayoutItem[] items;

		public _EUILayout()
		{
			_uiObj = new EUILayout();
		}

		internal new EUILayout uiObj { get { return _uiObj as EUILayout; } }

		internal override void initialise(IEUIExtension owner, Dictionary<string, EUIElement> itemsById)
		{
			base.initialise(owner, itemsById);
			if (items != null) {
				EUILayoutItem[] _eui = new EUILayoutItem[items.Length];
				for (int i = 0; i < items.Length; i++) {
					_eui [i] = items [i].uiObj;
					items [i].initialise (owner, itemsById);
					_eui [i].initialise (owner, itemsById);
				}
				uiObj.Items = _eui;
			}
		}

		internal override void bind(_IEUIBinder binder)
		{
			base.bind(binder);
			uiObj.Title.bind(uiObj, binder, TITLE_ATTR, title);
			if (items != null) {
				foreach (_EUILayoutItem _item in items) {
					_item.bind (binder);
				}
			}
		}
	}

	public class _EUISubHeader : _EUIControl
	{
		public _EUISubHeader()
		{
			_uiObj = new EUISubHeader();
		}
	}

	public class _EUISegmentedSlider<T> : _EUIEnabledControl
	{
		protected const string VALUE_ATTR = "value";
		[XmlAttribute(VALUE_ATTR)] public string value;

		public _EUISegmentedSlider()
		{
			_uiObj = new EUISegmentedSlider<T>();
		}

		internal new EUISegmentedSlider<T> uiObj { get { return _uiObj as EUISegmentedSlider<T>; } }

		internal override void bind(_IEUIBinder binder)
		{
			base.bind(binder);
			uiObj.Value.bind(uiObj, binder, VALUE_ATTR, value);
		}
	}

	/// <summary>
	/// The definition does not initialise the tile's runtime element, so the tile does.
	/// </summary>
	public class _EUITile : _EUIStatusAndNavigation
	{
		public _EUITile()
		{
			_uiObj = new EUITile();
		}

		internal new EUITile uiObj { get { return _uiObj as EUITile; } }

		internal override void initialise(IEUIExtension owner, Dictionary<string, EUIElement> itemsById)
		{
			base.initialise(owner, itemsById);
			uiObj.initialise(owner, itemsById);
		}
	}

	public class _EUIVersion : _EUIElement
	{
		public _EUIVersion()
		{
			_uiObj = new EUIVersion();
		}

		internal new EUIVersion uiObj { get { return _uiObj as EUIVersion; } }
	}

	public class _EUIAlert : _EUIControl
	{
		public _EUIAlert()
		{
			_uiObj = new EUIAlert();
		}

		internal new EUIAlert uiObj { get { return _uiObj as EUIAlert; } }
	}

	public class _EUIConfirmation : _EUIAlert
	{
	}

	public class _EUIActionSelector : _EUIAlert
	{
	}
}
