/*
 * Turns an XML UI definition into a tree of builder nodes, each paired with a runtime EUIElement
 * held in _uiObj. BuildFromXML parses through TypedXmlReader, where a comment holding "@valuetype
 * x" adds "_x" to the next name read. It then calls initialise, which walks the tree, copies plain
 * values such as ids, and attaches layouts and alerts to the runtime definition. Bind comes later:
 * it creates a fresh Binder and walks the tree again, binding each attribute string to its runtime
 * property. Every override calls its base first, so each class layer adds only its own attributes.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Reflection;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Janus.Debug;

namespace Janus.ExtensionUI
{
	/// <summary>
	/// Base class for deserialising XML definitions.  Every element should inherit from this.
	/// This provides basic services for binding and unbinding definitions and commands.
	/// The definition tree, or theoretical tree, is composed of _EUIElement and uiObj pairs i.e.
	/// _EUIElement.uiObj.parent = _EUIElement.parent.uiObj.  If you spot one where this is not true 
	/// then please adjust one or more _EUIElement classes to umbrella the underlying uiObj deficiency.
	/// </summary>
	public class _EUIElement
	{
		/// <summary>
		/// The runtime element paired with this node. It is created by concrete subclass
		/// constructors such as _EUIStatusAndNavigation and _EUIDefinition; this base leaves it
		/// null.
		/// </summary>
		protected EUIElement _uiObj;
		protected readonly Debug.Debug DBG;

		public _EUIElement ()
		{
			DBG = new Debug.Debug(this, true);
		}

		public EUIElement uiObj { get { return _uiObj; } }

		/// <summary>
		/// Bind ourselves to a user interface definition and any UIEvents.
		/// </summary>
		/// <param name="owner">Owner IEUIExtension object.</param>
		/// <param name="itemsById">Dictionary of items by id.</param>
		internal virtual void initialise(IEUIExtension owner, Dictionary<string,EUIElement> itemsById)
		{
		}

		/// <summary>
		/// Attempt to bind the _EUIElement to the UI definition and user command
		/// callbacks defined in the _IEUIBinder.  Bind user callbacks with "+=" and definition
		/// attributes with the call to .bind()
		/// </summary>
		/// <param name="binder">Binder.</param>
		internal virtual void bind(_IEUIBinder binder)
		{
            // A runtime object that can hold classes receives the binder's class table before any
            // attribute is bound.
            if (_uiObj is IEUIClassHolder)
            {
                ((IEUIClassHolder)_uiObj).knownClasses = binder.Classes;
            }
		}
	}

	/// <summary>
	/// Layout element allows for items to be made visible or invisible based on a predicate
	/// </summary>
	public class _EUILayoutItem : _EUIElement
	{
		// Required field for Serializer
		protected const string VISIBLE_ATTR = "visible";
		/// <summary>
		/// The raw XML attribute text, or null when the attribute is absent. It is handed to the
		/// binder together with its attribute name.
		/// </summary>
		[XmlAttribute(VISIBLE_ATTR)] public string visible;

		/// <summary>
		/// A typed view of _uiObj. `as` gives null when the paired object is of another type, and
		/// bind would then throw.
		/// </summary>
		internal EUILayoutItem uiObj { get { return _uiObj as EUILayoutItem; } }

		internal override void bind(_IEUIBinder binder)
		{
			base.bind(binder);
			// base.bind runs first, so the class table is in place before the visible attribute is
			// bound.
			uiObj.Visible.bind(uiObj, binder, VISIBLE_ATTR, visible);
		}
	}

	/// <summary>
	/// Base class for all interactive user interface elements.
	/// </summary>
	public class _EUIControl : _EUILayoutItem
	{
		// Required field for Serializer
		[XmlAttribute] public string id;

		internal EUIControl uiObj { get { return _uiObj as EUIControl; } }

		internal override void initialise(IEUIExtension owner, Dictionary<string,EUIElement> itemsById)
		{
			base.initialise(owner, itemsById);
			// The id is copied once during initialise, before any bind, rather than being bound
			// like the other attributes.
			uiObj.Id = id;
		}
	}

	/// <summary>
	/// An extended form of _EUIControl which adds enable / disable states.
	/// </summary>
	public class _EUIEnabledControl : _EUIControl
	{
		// Required field for Serializer
		protected const string ENABLED_ATTR = "enabled";
		[XmlAttribute(ENABLED_ATTR)] public string enabled;

		internal EUIEnabledControl uiObj { get { return _uiObj as EUIEnabledControl; } }

		internal override void bind(_IEUIBinder binder)
		{
			base.bind(binder);
			uiObj.Enabled.bind(uiObj, binder, ENABLED_ATTR, enabled);
		}
	}

	public class _EUIStatusAndNavigation : _EUIEnabledControl
	{
		// Required field for Serializer
		protected const string LABEL_ATTR = "label";
		protected const string STATUS_ATTR = "status";
		protected const string STATUSICON_ATTR = "statusicon";
		protected const string NAVIGATIONPARAMETERS_ATTR = "navigationparameters";
		[XmlAttribute(LABEL_ATTR)] public string label;
		[XmlAttribute(STATUS_ATTR)] public string status;
		[XmlAttribute(STATUSICON_ATTR)] public string statusicon;
		[XmlAttribute] public string navigation;
		[XmlAttribute(NAVIGATIONPARAMETERS_ATTR)] public string navigationparameters;

		public _EUIStatusAndNavigation()
			:base()
		{
			// This class creates its own runtime object, which the typed uiObj views of all its
			// base classes then read.
			_uiObj = new EUIStatusAndNavigation();
		}

		internal new EUIStatusAndNavigation uiObj { get { return _uiObj as EUIStatusAndNavigation; } }

		internal override void initialise(IEUIExtension owner, Dictionary<string,EUIElement> itemsById)
		{
			base.initialise(owner, itemsById);
			// navigation is copied as a plain value, unlike the four attributes bound in bind
			// below.
			uiObj.Navigation = navigation;
		}

		internal override void bind(_IEUIBinder binder)
		{
			base.bind(binder);
			uiObj.Label.bind(uiObj, binder, LABEL_ATTR, label);
			uiObj.Status.bind(uiObj, binder, STATUS_ATTR, status);
			uiObj.StatusIcon.bind(uiObj, binder, STATUSICON_ATTR, statusicon);
			uiObj.NavigationParameters.bind(uiObj, binder, NAVIGATIONPARAMETERS_ATTR, navigationparameters);
		}
	}

	/// <summary>
	/// Our high level container class for xml deserialization
	/// </summary>
	[XmlRoot("uidefinition", IsNullable = false)]
	public class _EUIDefinition : _EUIElement
	{
		#region XML Serialized Data
		/// <summary>
		/// version and tile are dereferenced without null checks in initialise and bind, so the XML
		/// must contain both. layouts and alerts may be absent.
		/// </summary>
		public _EUIVersion version;
		public _EUITile tile;
		[XmlArray, XmlArrayItem("layout", typeof(_EUILayout))] public _EUILayout[] layouts;
		/// <summary>
		/// Each alert's element name picks its type: confirmation or actionselector.
		/// </summary>
		[XmlArray, XmlArrayItem("confirmation", typeof(_EUIConfirmation))
				, XmlArrayItem("actionselector", typeof(_EUIActionSelector))] public _EUIAlert[] alerts;
		#endregion

		public _EUIDefinition ()
		{
			EUIDefinition _def = new EUIDefinition();
			_uiObj = _def;
			// Gives the runtime definition a reference back to this builder.
			_def.setDefinitionBuilder (this);
		}

		internal EUIDefinition uiObj { get { return _uiObj as EUIDefinition; } }

		public static _EUIDefinition BuildFromXML(IEUIExtension owner, string xml)
		{
			XmlSerializer _ser = new XmlSerializer(typeof (_EUIDefinition));
			_EUIDefinition _definition = null;
			// Unknown XML nodes and attributes are printed to the console and skipped; they do not
			// stop deserialisation.
			_ser.UnknownNode += new XmlNodeEventHandler (_serializerUnknownNode);
			_ser.UnknownAttribute += new XmlAttributeEventHandler (_serializerUnknownAttribute);
			using (System.Xml.XmlReader _reader = new TypedXmlReader(new System.IO.StringReader(xml)))
			{
				_definition = (_EUIDefinition)_ser.Deserialize (_reader);
			}

			// One empty id dictionary is shared by the whole tree during initialise.
			_definition.initialise (owner, new Dictionary<string, EUIElement> ());

			return _definition;
		}

		#region Binding and USer Commands
		// Binder in our namespace, needed to see internals of _EUIDefinition
		protected class Binder : _IEUIBinder
		{
			public Dictionary<Type, ClassDefinition> Classes { get; protected set; }
			public Dictionary<string, List<IEUIAction>> Commands { get; protected set; }
			public Dictionary<string, PropertyValue> Properties { get; protected set; }
			public Dictionary<string, List<object>> Attributes { get; protected set; }

			public Binder() : base()
			{
				Classes = new Dictionary<Type,ClassDefinition>();
				Commands = new Dictionary<string, List<IEUIAction>>();
				Properties = new Dictionary<string, PropertyValue>();
				Attributes = new Dictionary<string,List<object>>();
			}
		}

		private Binder _binder;

		/// <summary>
		/// Null until Bind has been called.
		/// </summary>
		[XmlIgnore] public Dictionary<string, List<IEUIAction>> Commands { 
			get { 
				if (_binder != null) {
					return _binder.Commands;
				}
				return null;
			} 
		}

		[XmlIgnore] public Dictionary<string, List<Object>> Attributes { 
			get { 
				if (_binder != null) {
					return _binder.Attributes;
				}
				return null;
			} 
		}

		public void Bind()
		{
			// Each call builds a new Binder, so the tables from any earlier Bind are no longer
			// returned by Commands or Attributes.
			_binder = new Binder();
			bind(_binder);
		}

		#endregion

		#region Internal logic for binder

		/// <summary>
		/// Called after deserialisation completes.  Walk the definition tree to build uiObj nodes and update the
		/// companion .parent values.
		/// </summary>
		/// <param name="owner">Extension.</param>
		/// <param name="itemsById">Dictionary of various items by id.</param>
		internal override void initialise(IEUIExtension owner, Dictionary<string,EUIElement> itemsById)
		{
			base.initialise(owner, itemsById);

			version.initialise(owner, itemsById);
			tile.initialise(owner, itemsById);
			// layouts[]
			if (layouts != null) {
				EUILayout[] _eui = new EUILayout[layouts.Length];
				for (int i = 0; i < layouts.Length; i++) {
					// Each layout's builder is initialised before its runtime object, and both get
					// the same owner and dictionary. Alerts follow the same order below.
					_eui [i] = layouts [i].uiObj;
					layouts [i].initialise (owner, itemsById);
					_eui [i].initialise (owner, itemsById);
				}
				uiObj.Layouts = _eui;
			}
			// alerts[]
			if (alerts != null) {
				EUIAlert[] _eui = new EUIAlert [alerts.Length];
				for (int i = 0; i < alerts.Length; i++) {
					_eui [i] = alerts [i].uiObj;
					alerts [i].initialise (owner, itemsById);
					_eui [i].initialise (owner, itemsById);
				}
				uiObj.Alerts = _eui;
			}

			// The definition's own runtime object is initialised last, after all its children and
			// after version and tile are attached.
			uiObj.Version = version.uiObj;
			uiObj.Tile = tile.uiObj;
			uiObj.initialise (owner, itemsById);
		}

		/// <summary>
		/// Called after initialise to bind the uiObj nodes.  The _IEUIBinder.BindProperty will be called as needed to bind visual
		/// elements on the UI to the corresponding properties on the device.
		/// </summary>
		/// <param name="binder">Binder.</param>
		internal override void bind(_IEUIBinder binder)
		{
			version.bind(binder);
			tile.bind(binder);
			if (layouts != null) {
				foreach (_EUILayout _layout in layouts) {
					_layout.bind (binder);
				}
			}
			if (alerts != null) {
				foreach (_EUIAlert _alert in alerts) {
					_alert.bind (binder);
				}
			}
		}
		#endregion

		#region Reflection and internal logging
		private static void _serializerUnknownNode(object sender, XmlNodeEventArgs e)
		{
			Console.WriteLine("Unknown Node:"
				+e.Name+"\t"+e.Text
				+"\t"+e.NodeType
				+"\t"+e.ObjectBeingDeserialized);
		}	

		private static void _serializerUnknownAttribute(object sender, XmlAttributeEventArgs e)
		{
			System.Xml.XmlAttribute attr = e.Attr;
			Console.WriteLine("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
		}
		#endregion
	}

	/// <summary>
	/// Derived from the .NET XmlTextReader, this custom class allows 
	/// us to read special tags embedded into the XML doucment. This
	/// allows corelation to the actual data type bound to the element
	/// in our case the EUIAttribute<T>.  
	/// For example in the tag:
	/// 
	/// &lt;!-- @valuetype int --&gt;
	/// &lt;attribute&gt;
	/// 
	/// sets the value type flag "int", which is 
	/// then caught and used by the TypedNameTable
	/// below.
	/// </summary>
	internal class TypedXmlReader : System.Xml.XmlTextReader {
		private static readonly System.Text.RegularExpressions.Regex TAG_PATTERN 
			= new System.Text.RegularExpressions.Regex(@"@valuetype\s+([a-z0-9]+)"
				, System.Text.RegularExpressions.RegexOptions.Compiled);
		private TypedNameTable _nt;

		public TypedXmlReader(System.IO.TextReader input) : base(input, new TypedNameTable()) {
			// With no resolver, external references in the XML are not fetched.
			this.XmlResolver = null;
			_nt = (TypedNameTable) this.NameTable;
		}

		/// <summary>
		/// Reads a node.
		/// </summary>
		public override bool Read() {
			bool res = base.Read();
			if (res && this.NodeType == System.Xml.XmlNodeType.Comment) {
				System.Text.RegularExpressions.Match m = TAG_PATTERN.Match(this.Value);
				if (m.Success) {
					// The suffix waits in the name table and applies only to the next name added.
					// "@valuetype int" makes it "_int".
					_nt.SuffixNext = "_" + m.Groups[1].Value;
				}
			}
			return res;
		}
	}

	internal class TypedNameTable : System.Xml.NameTable {
		internal string SuffixNext { get; set; }

		public TypedNameTable() : base() { }

		public override string Add(string key)
		{
			if (SuffixNext != null) {
				key += SuffixNext;
				SuffixNext = null;
			}
			return base.Add(key);
		}

		public override string Add(char[] key, int start, int len)
		{
			// The char-array overload goes through the string overload, so the suffix applies
			// whichever one the reader calls.
			return Add(new string(key, start, len));
		}
	}
}
