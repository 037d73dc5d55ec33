/*
 * The runtime side of a UI definition: the elements an extension reads and writes. Their class
 * tree mirrors the builders' in _EUIElement.cs and _EUILayout.cs. initialise gives each element
 * its owning extension and files each control under its id; the definition keeps that table for
 * its indexer.
 */
using System.Collections.Generic;

namespace Janus.ExtensionUI
{
	public class EUIElement
	{
		/// <summary>
		/// Set by initialise and null until then; binding an attribute of this element reaches
		/// DefineProperty through it, so initialise has to run before bind.
		/// </summary>
		private IEUIExtension _extension;

		public IEUIExtension Extension { get { return _extension; } }

		internal virtual void initialise(IEUIExtension owner, Dictionary<string, EUIElement> itemsById)
		{
			_extension = owner;
		}
	}

	public class EUILayoutItem : EUIElement
	{
		/// <summary>
		/// Starts true, so an item shows until something sets it otherwise.
		/// </summary>
		private readonly EUIAttribute<bool> _visible = new EUIAttribute<bool>(true);

		/// <summary>
		/// The setter copies into the existing attribute instead of replacing it, so a bound
		/// property stays bound and receives the value; e.g. Visible = false converts false into a
		/// new attribute whose value is then written into the bound property. Assigning null writes
		/// false.
		/// </summary>
		public EUIAttribute<bool> Visible { get { return _visible; } set { _visible.assign(value); } }
	}

	public class EUIControl : EUILayoutItem
	{
		public string Id { get; set; }

		internal override void initialise(IEUIExtension owner, Dictionary<string, EUIElement> itemsById)
		{
			base.initialise(owner, itemsById);
			// A control without an id is not filed; a repeated id replaces the earlier control, so
			// the indexer returns the one initialised last.
			if (Id != null)
			{
				itemsById[Id] = this;
			}
		}
	}

	public class EUIEnabledControl : EUIControl
	{
		private readonly EUIAttribute<bool> _enabled = new EUIAttribute<bool>(true);

		public EUIAttribute<bool> Enabled { get { return _enabled; } set { _enabled.assign(value); } }
	}

	public class EUIStatusAndNavigation : EUIEnabledControl
	{
		private readonly EUIAttribute<string> _label = new EUIAttribute<string>();
		private readonly EUIAttribute<string> _status = new EUIAttribute<string>();
		private readonly EUIAttribute<string> _statusIcon = new EUIAttribute<string>();
		private readonly EUIAttribute<string> _navigationParameters = new EUIAttribute<string>();

		public EUIAttribute<string> Label { get { return _label; } set { _label.assign(value); } }
		public EUIAttribute<string> Status { get { return _status; } set { _status.assign(value); } }
		public EUIAttribute<string> StatusIcon { get { return _statusIcon; } set { _statusIcon.assign(value); } }
		public EUIAttribute<string> NavigationParameters { get { return _navigationParameters; } set { _navigationParameters.assign(value); } }
		/// <summary>
		/// A plain string, unlike the attributes above, so it can't be bound to a device property.
		/// </summary>
		public string Navigation { get; set; }
	}

	public class EUILayout : EUIControl
	{
		private readonly EUIAttribute<string> _title = new EUIAttribute<string>();

		public EUIAttribute<string> Title { get { return _title; } set { _title.assign(value); } }
		/// <summary>
		/// Filled by the layout builder's initialise in the XML's item order; stays null for a
		/// layout without items.
		/// </summary>
		public EUILayoutItem[] Items { get; internal set; }
	}

	public class EUISubHeader : EUIControl
	{
	}

	public class EUISegmentedSlider<T> : EUIEnabledControl
	{
		/// <summary>
		/// A value attribute, so once bound, a user's change is held to any SetMinMax range,
		/// written back, and raised through its OnChanged.
		/// </summary>
		private readonly EUIValueAttribute<T> _value = new EUIValueAttribute<T>();

		public EUIValueAttribute<T> Value { get { return _value; } set { _value.assign(value); } }
	}

	public class EUITile : EUIStatusAndNavigation
	{
	}

	public class EUIVersion : EUIElement
	{
	}

	public class EUIAlert : EUIControl
	{
	}

	public class EUIDefinition : EUIElement
	{
		private _EUIDefinition _definitionBuilder;
		/// <summary>
		/// Starts empty so the indexer gives null instead of failing before initialise; initialise
		/// then swaps in the table the controls fill.
		/// </summary>
		private Dictionary<string, EUIElement> _itemsById = new Dictionary<string, EUIElement>();

		public EUILayout[] Layouts { get; internal set; }
		public EUIAlert[] Alerts { get; internal set; }
		public EUIVersion Version { get; internal set; }
		public EUITile Tile { get; internal set; }

		/// <summary>
		/// BindToUI calls Bind through this builder after the UI is created.
		/// </summary>
		internal _EUIDefinition DefinitionBuilder { get { return _definitionBuilder; } }

		public void setDefinitionBuilder(_EUIDefinition builder)
		{
			_definitionBuilder = builder;
		}

		internal override void initialise(IEUIExtension owner, Dictionary<string, EUIElement> itemsById)
		{
			base.initialise(owner, itemsById);
			_itemsById = itemsById;
		}

		/// <summary>
		/// The control with this id, or null when the definition has none.
		/// </summary>
		public EUIElement this[string id]
		{
			get {
				EUIElement element;
				return _itemsById.TryGetValue(id, out element) ? element : null;
			}
		}
	}
}
