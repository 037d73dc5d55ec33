/*
 * Stand-in for the Crestron SDK's device types: the extension device with its properties, the
 * gateway that hands paired devices to the host, and the audio-video switcher with its extenders.
 * Members marked "host" are what the control system calls; a stand-in host is example/.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;

namespace Crestron.RAD.DeviceTypes.ExtensionDevice
{
	/// <summary>
	/// A class of object properties a UI can list. No UI here lists objects.
	/// </summary>
	public class ClassDefinition
	{
	}

	/// <summary>
	/// One device property. UserChanged is raised when the host's user changes it.
	/// </summary>
	public class PropertyValue
	{
		public string Key { get; private set; }
		public object Value { get; set; }
		public event Action<object> UserChanged;

		public PropertyValue(string key)
		{
			Key = key;
		}

		internal void raiseUserChanged(object value)
		{
			if (UserChanged != null)
				UserChanged(value);
		}
	}

	public abstract class AExtensionDevice : IDisposable
	{
		private readonly Dictionary<string, PropertyValue> _properties = new Dictionary<string, PropertyValue>();
		private Dictionary<string, object> _committed = new Dictionary<string, object>();

		/// <summary>
		/// Fills Manufacturer and BaseModel from the driver's data file.
		/// </summary>
		protected AExtensionDevice()
		{
			DriverData = DeviceDriverData.Load(GetType());
			if (DriverData != null)
			{
				Manufacturer = DriverData.Manufacturer;
				BaseModel = DriverData.BaseModel;
			}
		}

		public byte Id { get; set; }
		public string Manufacturer { get; private set; }
		public string BaseModel { get; private set; }
		public DeviceDriverData DriverData { get; private set; }
		public ISerialTransport ConnectionTransport { get; set; }
		public ABaseDriverProtocol DeviceProtocol { get; set; }
		public bool Connected { get; set; }

		/// <summary>
		/// Gives the device property with this key, creating it on first use.
		/// </summary>
		public PropertyValue DefineProperty(string key)
		{
			lock (_properties)
			{
				PropertyValue property;
				if (!_properties.TryGetValue(key, out property))
				{
					property = new PropertyValue(key);
					_properties[key] = property;
				}
				return property;
			}
		}

		/// <summary>
		/// Publishes every property's current value to the host.
		/// </summary>
		public void Commit()
		{
			lock (_properties)
			{
				_committed = _properties.ToDictionary(pair => pair.Key, pair => pair.Value.Value);
			}
		}

		/// <summary>
		/// Host: the property values as of the last Commit, in the order they were defined.
		/// </summary>
		public IDictionary<string, object> CommittedProperties
		{
			get { return _committed; }
		}

		/// <summary>
		/// Host: the user changed a property on the page. False when the device has no such key.
		/// </summary>
		public bool UserChangeProperty(string key, object value)
		{
			PropertyValue property;
			lock (_properties)
			{
				if (!_properties.TryGetValue(key, out property))
					return false;
			}
			property.raiseUserChanged(value);
			return true;
		}

		public virtual void Dispose()
		{
			if (DeviceProtocol != null)
				DeviceProtocol.Dispose();
		}
	}
}

namespace Crestron.RAD.DeviceTypes.Gateway
{
	public class GatewayPairedDeviceInformation
	{
		public string Id { get; private set; }
		public string Name { get; private set; }
		public string Description { get; private set; }
		public string Manufacturer { get; private set; }
		public string Model { get; private set; }
		public string DeviceType { get; private set; }
		public string DeviceSubType { get; private set; }

		public GatewayPairedDeviceInformation(string id, string name, string description, string manufacturer,
			string model, string deviceType, string deviceSubType)
		{
			Id = id;
			Name = name;
			Description = description;
			Manufacturer = manufacturer;
			Model = model;
			DeviceType = deviceType;
			DeviceSubType = deviceSubType;
		}
	}

	public class GatewayPairedDevice
	{
		public GatewayPairedDeviceInformation Information { get; set; }
		public object Device { get; set; }
	}

	/// <summary>
	/// A driver that brings other devices with it and hands them to the host.
	/// </summary>
	public abstract class AGateway : IDisposable
	{
		private readonly List<GatewayPairedDevice> _pairedDevices = new List<GatewayPairedDevice>();

		protected void AddPairedDevice(GatewayPairedDeviceInformation information, object device)
		{
			_pairedDevices.Add(new GatewayPairedDevice { Information = information, Device = device });
		}

		/// <summary>
		/// Host: the paired devices in the order they were added.
		/// </summary>
		public IList<GatewayPairedDevice> PairedDevices
		{
			get { return _pairedDevices; }
		}

		public virtual void Dispose()
		{
			_pairedDevices.Clear();
		}
	}
}

namespace Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender
{
	public class AudioVideoExtender
	{
		public string Id { get; set; }
		public string ApiIdentifier { get; set; }
		public string AudioSourceExtenderId { get; set; }
		public uint VolumePercent { get; set; }
		public bool Muted { get; set; }
	}
}

namespace Crestron.RAD.DeviceTypes.AudioVideoSwitcher
{
	using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;

	public abstract class AAudioVideoSwitcherProtocol : ABaseDriverProtocol
	{
		private readonly List<AudioVideoExtender> _extenders = new List<AudioVideoExtender>();

		protected AAudioVideoSwitcherProtocol(ISerialTransport transport, byte id) : base(transport, id)
		{
		}

		public event Action<string> RxOut;
		public bool EnableLogging { get; set; }
		public Action<string> CustomLogger { get; set; }
		public bool IsConnected { get; private set; }
		public bool PowerIsOn { get; protected set; }

		/// <summary>
		/// Creates one extender for each input and output in the driver data.
		/// </summary>
		public override void Initialize(object driverData)
		{
			base.Initialize(driverData);
			DeviceDriverData data = driverData as DeviceDriverData;
			if (data == null || _extenders.Count > 0)
				return;
			foreach (ExtenderData extender in data.Inputs.Concat(data.Outputs))
				_extenders.Add(new AudioVideoExtender { Id = extender.Id, ApiIdentifier = extender.ApiIdentifier });
		}

		public AudioVideoExtender GetExtenderByApiIdentifier(string apiIdentifier)
		{
			return _extenders.FirstOrDefault(x => x.ApiIdentifier == apiIdentifier);
		}

		protected virtual void ConnectionChanged(bool connected)
		{
			IsConnected = connected;
		}

		protected override void ConnectionChangedEvent(bool connection)
		{
			ConnectionChanged(connection);
		}

		protected override void ChooseDeconstructMethod(ValidatedRxData validatedData)
		{
		}

		public abstract void PowerOn();
		public abstract void PowerOff();
		public abstract void PowerToggle();
		public abstract void RouteVideoInput(string inputId, string outputId);
		public abstract void RouteAudioInput(string inputId, string outputId);
		public abstract void ExtenderSetVolume(AudioVideoExtender extender, uint volume);
		public abstract void ExtenderPressVolumeUp(AudioVideoExtender extender);
		public abstract void ExtenderReleaseVolumeUp(AudioVideoExtender extender);
		public abstract void ExtenderPressVolumeDown(AudioVideoExtender extender);
		public abstract void ExtenderReleaseVolumeDown(AudioVideoExtender extender);
		public abstract void ExtenderMuteOff(AudioVideoExtender extender);
		public abstract void ExtenderMuteOn(AudioVideoExtender extender);
		public abstract void ExtenderMute(AudioVideoExtender extender);
	}

	public abstract class AAudioVideoSwitcher : IDisposable
	{
		/// <summary>
		/// Reads the driver's data file, which lists its extenders.
		/// </summary>
		protected AAudioVideoSwitcher()
		{
			AudioVideoSwitcherData = DeviceDriverData.Load(GetType());
		}

		public byte Id { get; set; }
		public int Port { get; set; }
		public ISerialTransport ConnectionTransport { get; set; }
		public AAudioVideoSwitcherProtocol AudioVideoSwitcherProtocol { get; set; }
		public DeviceDriverData AudioVideoSwitcherData { get; private set; }
		public bool EnableLogging { get; set; }
		public bool EnableRxDebug { get; set; }
		public bool EnableTxDebug { get; set; }
		protected bool InternalEnableLogging { get { return EnableLogging; } }
		protected Action<string> InternalCustomLogger { get; set; }

		protected void SendRxOut(string message)
		{
			if (EnableRxDebug)
				Console.WriteLine("RX: " + message);
		}

		public virtual void Dispose()
		{
			if (ConnectionTransport != null)
				ConnectionTransport.Stop();
		}
	}
}
