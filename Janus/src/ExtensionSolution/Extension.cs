/*
 * Gives one mix of a core audio driver a page of level sliders. Initialize creates a stub
 * transport and protocol, subscribes to the core driver's volume and stereo feedback, and then
 * either refreshes an existing UI or calls BindToUI. OnUICreated looks up the sliders and files
 * them under channel keys 100–107, 200 and 300–303. OnUIBound attaches a change handler to each
 * slider; each handler sends the slider's percentage for its key through SetMixInputVolumeLevel.
 * Every feedback event reruns setDeviceProperties, which rereads visibility and level for all
 * sliders from the core driver. CoreDriver and MixId must be set before Initialize, and
 * OnUICreated must run before OnUIBound.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;
using Crestron.SimplSharpPro;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Exceptions;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Attributes.RadMethod;
using Crestron.RAD.ProgramLibrary.PlatformManager.Driver;
using Crestron.RAD.ProgramLibrary.PlatformManager;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Logging;
using Janus.ExtensionUI;
using Janus.Debug;
using Janus.Crestron.Blaze.PowerZone;

namespace ExtensionSolution
{
	/// <summary>
	/// A transport that sends nothing. Start and Stop only raise ConnectionChanged with true and
	/// false.
	/// </summary>
	public class GenericTransport:ATransportDriver
	{
		/// <summary>
		/// Outgoing messages are dropped here. Level changes reach the device through the core
		/// driver in SetMixInputVolumeLevel instead.
		/// </summary>
		public override void SendMethod (string message, object[] paramaters)
		{

		}

		public override void Start ()
		{
			// Call the event ConnectionChanged whith a bool that represents the state of the connection (true = connected, false = disconnected).
			// YOU DO NOT NEED TO CALL START FOR THIS DEVICE DRIVER TO FUNCTION
			if (ConnectionChanged != null)
				ConnectionChanged (true);
		}

		public override void Stop ()
		{
			if (ConnectionChanged != null)
				ConnectionChanged (false);
		}
	}

	/// <summary>
	/// A protocol whose handlers do nothing. It exists so that Initialize has a DeviceProtocol to
	/// hand DriverData to.
	/// </summary>
	public class ExtensionProtocol : ABaseDriverProtocol
	{
		public ExtensionProtocol (ISerialTransport transport, byte id) : base(transport, id)
		{
		}

		// Called with updates to the driver's connection status
		protected override void ConnectionChangedEvent (bool connection)
		{
			
		}

		// Called with complete (delineated) messages from the driver
		protected override void ChooseDeconstructMethod (ValidatedRxData validatedData)
		{
		}
	}

	public class Extension : EUIExtensionDevice, ICloudConnected, ISerial, IMixInputsExtension
	{
		/// <summary>
		/// Set only by the (id, name) constructor, so it stays null when the parameterless
		/// constructor is used. PairedDeviceInformation exposes it as a plain object.
		/// </summary>
		GatewayPairedDeviceInformation _pairedDeviceInformation;
		protected static readonly Debug DBG = new Debug(typeof(Extension).FullName);
		public object PairedDeviceInformation { get { return _pairedDeviceInformation; } }
		/// <summary>
		/// Lists the parameter types of the (id, name) constructor, in order.
		/// </summary>
		public static readonly Type[] CONSTRUCTOR_SIGNATURE = {typeof(string), typeof(string)};
		#region Extension UI Bindings
		//=========================================================================================

		private EUIDefinition _ui;
		private EUILayout _homePage;
		private EUISubHeader _analogHeader;
		private EUISubHeader _spdifHeader;
		private EUISubHeader _danteHeader;
		/// <summary>
		/// Holds the last status given to SetConnectionStatus, so that OnUICreated can apply it
		/// again once the UI exists.
		/// </summary>
		private bool _connected = false;
		private bool _uiCreated = false;
		private bool _uiBound = false;

		/// <summary>
		/// Dereferences the core driver, so CoreDriver must be set first. For example,
		/// IntegrationID "amp1" with MixId 2 gives "Extension_amp1_Mixer_2".
		/// </summary>
		public string ExtensionId {
			get { return string.Format ("Extension_{0}_Mixer_{1}", _coreDriver.IntegrationID, MixId); }
		}

		private bool _added = false;

		public bool Added {
			get { return _added; }
			set { _added = value; }
		}

		private BlazeWrapper _coreDriver;

		public BlazeWrapper CoreDriver {
			get { return _coreDriver; }
			set {				
				_coreDriver = value;
			}
		}

		private ushort _mixId;

		/// <summary>
		/// Selects the mix that every level read, every level write and the feedback filter use.
		/// </summary>
		public ushort MixId {
			get { return _mixId; }
			set {
                _mixId = value;
			}
		}

		public void ConsoleCommand(String cmd)
		{
			// Splits on spaces and forwards all the words only when the first word contains
			// "debug", ignoring case. "Debug on" is forwarded as ["Debug","on"]; an empty command
			// splits to [""] and does nothing.
			string[] parsedString = cmd.Split(' ');
			if (parsedString[0].ToLower().Contains("debug"))
			{
				Debug.ConsoleCommand(parsedString);
			}
		}

		private Dictionary<string, string> _defaultTranslations = new Dictionary<string, string> {
		};

		private Dictionary<string, string> _translations = new Dictionary<string, string> {
		};

		/// <summary>
		/// Slider maps keyed by channel number: analog 100–107, S/PDIF 200 and network 300–303. The
		/// same key is what gets passed to the core driver's GetInputVisible and
		/// GetInputFromChannel.
		/// </summary>
		Dictionary<int, EUISegmentedSlider<int>> _analogInputs = new Dictionary<int, EUISegmentedSlider<int>>();
		Dictionary<int, EUISegmentedSlider<int>> _danteInputs = new Dictionary<int, EUISegmentedSlider<int>>();
		Dictionary<int, EUISegmentedSlider<int>> _spdifInputs = new Dictionary<int, EUISegmentedSlider<int>>();
		// Mix Gain Cache
		Dictionary<int, int> _inputGain = new Dictionary<int, int>();
		#endregion
		#region Constructor for the Extension
		public Extension () : base()
		{
            
		}

		public Extension (string id, string name) :
			base()
		{
			DBG.d("Extension - new");
			// Manufacturer and BaseModel are inherited values and feed both the description and
			// the paired-device record.
			string extDescription = string.Format ("{0} {1} Extension", Manufacturer, BaseModel);
			_pairedDeviceInformation = new GatewayPairedDeviceInformation (id, name, extDescription, Manufacturer, BaseModel,
					"Extension", "Extension");
		}

		#endregion
		#region Extension Functions for Initialise
		/// <summary>
		/// This function is called by the system after the Extension is instatiated by the system and configurations have been applied
		/// </summary>
		public void Initialize ()
		{
			DBG.i("Extension - Initialize");
			ConnectionTransport = new GenericTransport ();
			var deviceProtocol = new ExtensionProtocol (ConnectionTransport, Id);
			DeviceProtocol = deviceProtocol;
			DeviceProtocol.Initialize (DriverData);
			// Any extra initialisations which you want to send to your device i.e. request various device commands
			if (_coreDriver != null) {
                _coreDriver.MixInputVolumeNativeChanged += _onMixInputVolumeFeedback;
				_coreDriver.AnalogIn12IsStereoChanged += _onAnalogIsStereroFeedback;
				_coreDriver.AnalogIn34IsStereoChanged += _onAnalogIsStereroFeedback;
				_coreDriver.AnalogIn56IsStereoChanged += _onAnalogIsStereroFeedback;
				_coreDriver.AnalogIn78IsStereoChanged += _onAnalogIsStereroFeedback;
            }
            // If OnUICreated already ran, the page is refreshed at once. Otherwise binding is left
            // to BindToUI, because the slider maps stay empty until OnUICreated fills them.
            if (_uiCreated)
            {
				OnUIExists();
            }
            else
            {
                BindToUI();
            }
            Commit();
		}

		/// <summary>
		/// Connected is reported false until both the UI and the core driver exist, but the
		/// requested status is kept. A true received before the UI exists becomes visible when
		/// OnUICreated calls this again with _connected.
		/// </summary>
		public void SetConnectionStatus(bool status) {
			_connected = status;
			if(!_uiCreated || _coreDriver == null) {
				Connected = false;
				return;
			}
			Connected = _connected;
		}

		private void setTileProperties()
        {
			if (!_uiCreated) {
				return;
			}
			// For example, MixId 3 gives "Mix 3 Input Adjustment". The guard above matters because
			// _homePage is null until OnUICreated.
			_homePage.Title = string.Format ("Mix {0} Input Adjustment", MixId);
        }

		private void setDeviceProperties()
		{
			if (!_uiCreated || _coreDriver == null) {
				return;
			}
			// For each slider, visibility comes from the channel key. The level is read only for
			// visible sliders: the key is mapped to a device input, then read as a percentage for
			// this mix. Hidden sliders keep their last value.
			foreach (KeyValuePair<int, EUISegmentedSlider<int>> pair in _analogInputs) {
				ushort channel = (ushort)pair.Key;
				EUISegmentedSlider<int> slider = pair.Value;
				slider.Visible = _coreDriver.GetInputVisible (channel);
				if (slider.Visible) {
					slider.Value = _coreDriver.GetMixInputVolumePercentage (MixId, (ushort)_coreDriver.GetInputFromChannel (channel));
				}
			}
			foreach (KeyValuePair<int, EUISegmentedSlider<int>> pair in _spdifInputs) {
				ushort channel = (ushort)pair.Key;
				EUISegmentedSlider<int> slider = pair.Value;
				slider.Visible = _coreDriver.GetInputVisible (channel);
				if (slider.Visible) {
					slider.Value = _coreDriver.GetMixInputVolumePercentage (MixId, (ushort)_coreDriver.GetInputFromChannel (channel));
				}
			}
			_danteHeader.Visible = false;
			foreach (KeyValuePair<int, EUISegmentedSlider<int>> pair in _danteInputs) {
				ushort channel = (ushort)pair.Key;
				EUISegmentedSlider<int> slider = pair.Value;
				slider.Visible = _coreDriver.GetInputVisible (channel);
				if (slider.Visible) {
					// Any visible network slider shows the network sub-header; with none it stays hidden.
					_danteHeader.Visible = true;
					slider.Value = _coreDriver.GetMixInputVolumePercentage (MixId, (ushort)_coreDriver.GetInputFromChannel (channel));
				}
			}
				
			// A single Commit after all three loops pushes every visibility and value change
			// together.
			Commit ();
		}

		/// <summary>
		/// Called when the UI object is created.  Request the initial state from the
		/// device, and load any previously cached attributes.
		/// </summary>
		/// <param name="ui">Ui.</param>
		protected override void OnUICreated (EUIDefinition ui)
		{
			DBG.d("OnUICreated");
			// DO NOT call Binding functions from OnUICreated
			// Store the UI object for later
			_ui = ui;
			// Lookups use `as`, so an id missing from the UI definition, or of the wrong type,
			// yields null. The SetMinMax calls below then throw, so the definition must contain
			// all these ids.
			_homePage = ui ["homePage"] as EUILayout;
            _analogHeader = ui["analogHeader"] as EUISubHeader;
            _spdifHeader = ui["spdifHeader"] as EUISubHeader;
            _danteHeader = ui["DanteHeader"] as EUISubHeader;

			_analogInputs [100] = ui ["analog1Input"] as EUISegmentedSlider<int>;
			_analogInputs [101] = ui ["analog2Input"] as EUISegmentedSlider<int>;
			_analogInputs [102] = ui ["analog3Input"] as EUISegmentedSlider<int>;
			_analogInputs [103] = ui ["analog4Input"] as EUISegmentedSlider<int>;
			_analogInputs [104] = ui ["analog5Input"] as EUISegmentedSlider<int>;
			_analogInputs [105] = ui ["analog6Input"] as EUISegmentedSlider<int>;
			_analogInputs [106] = ui ["analog7Input"] as EUISegmentedSlider<int>;
			_analogInputs [107] = ui ["analog8Input"] as EUISegmentedSlider<int>;

			_spdifInputs [200] = ui ["spdifInput"] as EUISegmentedSlider<int>;

			_danteInputs [300] = ui ["dante1Input"] as EUISegmentedSlider<int>;
			_danteInputs [301] = ui ["dante2Input"] as EUISegmentedSlider<int>;
			_danteInputs [302] = ui ["dante3Input"] as EUISegmentedSlider<int>;
			_danteInputs [303] = ui ["dante4Input"] as EUISegmentedSlider<int>;

			// The 0–100 range matches the percentages read through GetMixInputVolumePercentage and
			// sent through SetMixInputVolumePercentageLevel.
			_analogInputs [100].Value.SetMinMax (0, 100);
			_analogInputs [101].Value.SetMinMax (0, 100);
			_analogInputs [102].Value.SetMinMax (0, 100);
			_analogInputs [103].Value.SetMinMax (0, 100);
			_analogInputs [104].Value.SetMinMax (0, 100);
			_analogInputs [105].Value.SetMinMax (0, 100);
			_analogInputs [106].Value.SetMinMax (0, 100);
			_analogInputs [107].Value.SetMinMax (0, 100);

			_spdifInputs [200].Value.SetMinMax (0, 100);

			_danteInputs [300].Value.SetMinMax (0, 100);
			_danteInputs [301].Value.SetMinMax (0, 100);
			_danteInputs [302].Value.SetMinMax (0, 100);
			_danteInputs [303].Value.SetMinMax (0, 100);

			// The flag is set before SetConnectionStatus, so that call can report the real status
			// instead of false.
			_uiCreated = true;
			// Force set the info on our Extension UI
			SetConnectionStatus (_connected);
		}

		#endregion
		#region Bindings

		/// <summary>
		/// Does nothing without a core driver. The channel key is turned into a device input by the
		/// core driver, and the gain is sent as a percentage for this mix. Moving slider 301 to 40
		/// calls SetMixInputVolumePercentageLevel(MixId, GetInputFromChannel(301), 40).
		/// </summary>
		public void SetMixInputVolumeLevel(ushort channel, ushort gain) {
			DBG.i ("SetMixInputVolumeLevel");
			if (_coreDriver == null) {
				return;
			}
			DBG.i (string.Format ("SetMixInputVolumeLevel - Mix {0}, Input {1}, Gain {2}"
				, MixId, channel, gain));
			_coreDriver.SetMixInputVolumePercentageLevel (MixId,(ushort)_coreDriver.GetInputFromChannel (channel), gain);
		}

        /// <summary>
        /// This function is called when the UI binder subscribes to the UI object.This is where 
        /// we subscribe to user actions on the UI and set any defaults.
        /// </summary>
        /// <param name="ui"></param>
        protected override void OnUIBound(EUIDefinition ui)
        {
			DBG.d("OnUIBound");
			// Each handler passes its own fixed channel key. The cast to ushort fits because the
			// slider range is 0–100.
			_analogInputs[100].Value.OnChanged += (
				(sender, e) => {
					SetMixInputVolumeLevel (100, (ushort)e.Value);
				});
			_analogInputs[101].Value.OnChanged += (
				(sender, e) => {
					SetMixInputVolumeLevel (101, (ushort)e.Value);
				});
			_analogInputs[102].Value.OnChanged += (
				(sender, e) => {
					SetMixInputVolumeLevel (102, (ushort)e.Value);
				});
			_analogInputs[103].Value.OnChanged += (
				(sender, e) => {
					SetMixInputVolumeLevel (103, (ushort)e.Value);
				});
			_analogInputs[104].Value.OnChanged += (
				(sender, e) => {
					SetMixInputVolumeLevel (104, (ushort)e.Value);
				});
			_analogInputs[105].Value.OnChanged += (
				(sender, e) => {
					SetMixInputVolumeLevel (105, (ushort)e.Value);
				});
			_analogInputs[106].Value.OnChanged += (
				(sender, e) => {
					SetMixInputVolumeLevel (106, (ushort)e.Value);
				});
			_analogInputs[107].Value.OnChanged += (
				(sender, e) => {
					SetMixInputVolumeLevel (107, (ushort)e.Value);
				});

			_spdifInputs [200].Value.OnChanged += (
				(sender, e) => {
					SetMixInputVolumeLevel (200, (ushort)e.Value);
				});

			_danteInputs[300].Value.OnChanged += (
				(sender, e) => {
					SetMixInputVolumeLevel (300, (ushort)e.Value);
				});
			_danteInputs[301].Value.OnChanged += (
				(sender, e) => {
					SetMixInputVolumeLevel (301, (ushort)e.Value);
				});
			_danteInputs[302].Value.OnChanged += (
				(sender, e) => {
					SetMixInputVolumeLevel (302, (ushort)e.Value);
				});
			_danteInputs[303].Value.OnChanged += (
				(sender, e) => {
					SetMixInputVolumeLevel (303, (ushort)e.Value);
				});
			// Runs after the handlers are attached. It needs OnUICreated to have filled the maps,
			// since the indexers above throw KeyNotFoundException on an empty map.
			setTileProperties ();
			setDeviceProperties ();
            _uiBound = true;
            Commit();
        }

		/// <summary>
		/// The path Initialize takes when the UI was created earlier. It sets both flags and
		/// refreshes the page but attaches no slider handlers.
		/// </summary>
		private void OnUIExists()
        {
			_uiCreated = true;
			_uiBound = true;
			setTileProperties ();
			setDeviceProperties ();
        }

		private void _onMixInputVolumeFeedback(object sender, MixInputEventArgs args) {
			// Feedback for other mixes is ignored. The event's value is only logged, because
			// setDeviceProperties rereads every slider from the core driver.
			if (args.Mix != MixId) {
				return;
			}
			DBG.d (string.Format ("_onMixInputVolumeFeedback - Mix {0}, Input {1}, Gain {2}"
				, args.Mix, args.Input, args.Value));
			setDeviceProperties ();
		}

		private void _onAnalogIsStereroFeedback(object sender, IntegerEventArgs args) {
			DBG.d (string.Format ("_onAnalogIsStereroFeedback - {0}", args.Value));
			// A stereo change can alter which channels are visible, so the whole page is
			// refreshed.
			setDeviceProperties ();
		}

		#endregion
		#region Start and Stop
		/// <summary>
		/// Called when the Extension is stopped.  Clean up any local data sources outside the Shell to avoid memory leaks.
		/// </summary>
		public override void Dispose ()
		{
			DBG.d ("Dispose()");
			// Removes the same five handlers Initialize added. Clearing the core driver afterwards
			// turns SetMixInputVolumeLevel and setDeviceProperties into no-ops.
			if (_coreDriver != null) {
                _coreDriver.MixInputVolumeNativeChanged -= _onMixInputVolumeFeedback;
				_coreDriver.AnalogIn12IsStereoChanged -= _onAnalogIsStereroFeedback;
				_coreDriver.AnalogIn34IsStereoChanged -= _onAnalogIsStereroFeedback;
				_coreDriver.AnalogIn56IsStereoChanged -= _onAnalogIsStereroFeedback;
				_coreDriver.AnalogIn78IsStereoChanged -= _onAnalogIsStereroFeedback;
				_coreDriver = null;
			}
			base.Dispose ();
		}
		#endregion
	}
}
