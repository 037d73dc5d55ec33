/*
 * Stand-in for the Crestron SDK's driver basics: transports, the base protocol, the driver
 * interfaces, and the driver data file. A driver's data file is a JSON embedded in the driver's
 * assembly under the driver class's name, e.g. "AVSwitch_Ashly_FX_8_Zone_IP.json".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Crestron.SimplSharp;

namespace Crestron.RAD.Common.Transports
{
	public interface ISerialTransport
	{
		Action<bool> ConnectionChanged { get; set; }
		void SendMethod(string message, object[] paramaters);
		void Start();
		void Stop();
	}

	public abstract class ATransportDriver : ISerialTransport
	{
		public Action<bool> ConnectionChanged { get; set; }
		public abstract void SendMethod(string message, object[] paramaters);
		public abstract void Start();
		public abstract void Stop();
	}

	/// <summary>
	/// Holds the endpoint and the connection flag. The stand-in opens no socket: the drivers here
	/// stop it and reach the device through their own client.
	/// </summary>
	public class TcpTransport : ATransportDriver
	{
		public bool EnableLogging { get; set; }
		public bool EnableRxDebug { get; set; }
		public bool EnableTxDebug { get; set; }
		public string Address { get; private set; }
		public int Port { get; private set; }
		private bool _started;

		public void Initialize(IPAddress address, int port)
		{
			Address = address.ToString();
			Port = port;
		}

		public override void SendMethod(string message, object[] paramaters)
		{
		}

		public override void Start()
		{
			_started = true;
			if (ConnectionChanged != null)
				ConnectionChanged(true);
		}

		public override void Stop()
		{
			if (!_started)
				return;
			_started = false;
			if (ConnectionChanged != null)
				ConnectionChanged(false);
		}
	}
}

namespace Crestron.RAD.Common.BasicDriver
{
	using Crestron.RAD.Common.Transports;

	public class ValidatedRxData
	{
	}

	public abstract class ABaseDriverProtocol
	{
		protected ISerialTransport Transport { get; private set; }
		protected byte Id { get; private set; }
		protected object DriverData { get; private set; }

		protected ABaseDriverProtocol(ISerialTransport transport, byte id)
		{
			Transport = transport;
			Id = id;
			transport.ConnectionChanged += ConnectionChangedEvent;
		}

		public virtual void Initialize(object driverData)
		{
			DriverData = driverData;
		}

		protected abstract void ConnectionChangedEvent(bool connection);

		protected abstract void ChooseDeconstructMethod(ValidatedRxData validatedData);

		public virtual void Dispose()
		{
			Transport.ConnectionChanged -= ConnectionChangedEvent;
		}
	}

	public class ExtenderData
	{
		public string Id { get; set; }
		public string ApiIdentifier { get; set; }
	}

	/// <summary>
	/// A driver's data file. Load gives null when the driver's assembly holds no file for it.
	/// </summary>
	public class DeviceDriverData
	{
		public string Manufacturer { get; set; }
		public string BaseModel { get; set; }
		public List<ExtenderData> Inputs { get; set; }
		public List<ExtenderData> Outputs { get; set; }

		public static DeviceDriverData Load(Type driverType)
		{
			using (Stream stream = driverType.Assembly.GetManifestResourceStream(driverType.Name + ".json"))
			{
				if (stream == null)
					return null;
				return JsonSerializer.Deserialize<DeviceDriverData>(stream);
			}
		}
	}
}

namespace Crestron.RAD.Common.Interfaces
{
	using Crestron.SimplSharp;

	public interface ICloudConnected
	{
		void Initialize();
	}

	public interface ISerial
	{
	}

	public interface ITcp
	{
		int Port { get; }
		void Initialize(IPAddress ipAddress, int port);
	}
}
