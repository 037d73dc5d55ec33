/*
 * The platform driver: one connection to the amplifier through a BlazeWrapper, and one extension
 * page for each of its mixes. Initialize starts the wrapper with the count fields, then creates,
 * wires and starts an extension per mix and hands each to the host as a paired device. The
 * wrapper's connection state goes to every extension.
 */
using System.Collections.Generic;
using Crestron.SimplSharp;
using Crestron.RAD.DeviceTypes.Gateway;
using Janus.Crestron.Blaze.PowerZone;
using ExtensionSolution;

namespace PlatformSolution
{
	public class Platform : AGateway
	{
		protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(Platform).FullName);

		/// <summary>
		/// The amplifier's configuration, with the same defaults as SwitcherProtocol. They must be
		/// set before Initialize.
		/// </summary>
		public ushort zoneOutputs = 4;
		public ushort danteInputs = 4;
		public ushort analogInputs = 4;
		public ushort spDifInputs = 1;
		public ushort mixerInputs = 4;

		private BlazeWrapper _wrapper;
		private readonly List<IMixInputsExtension> _extensions = new List<IMixInputsExtension>();

		public int Port { get; private set; }

		public Platform () : base()
		{
		}

		protected virtual IMixInputsExtension createExtension(string id, string name)
		{
			return new Extension(id, name);
		}

		public void Initialize(IPAddress ipAddress, int port)
		{
			DBG.i(string.Format("Initialize {0}:{1}", ipAddress, port));
			Port = port;
			_wrapper = new BlazeWrapper();
			_wrapper.IntegrationID = ipAddress.ToString();
			_wrapper.ConnectionStatusChanged += _onConnectionStateFeedback;
			_wrapper.Initialize(ipAddress.ToString(), (ushort)port, zoneOutputs, analogInputs, spDifInputs, danteInputs, mixerInputs);

			for (ushort mix = 1; mix <= mixerInputs; mix++) {
				IMixInputsExtension extension = createExtension(
					string.Format("Extension_{0}_Mixer_{1}", _wrapper.IntegrationID, mix), string.Format("Mix {0}", mix));
				extension.CoreDriver = _wrapper;
				extension.MixId = mix;
				extension.Initialize();
				AddPairedDevice((GatewayPairedDeviceInformation)extension.PairedDeviceInformation, extension);
				extension.Added = true;
				lock (_extensions) {
					_extensions.Add(extension);
				}
				extension.SetConnectionStatus(_wrapper.Connected);
			}
		}

		private void _onConnectionStateFeedback(object sender, ConnectionStatusEventArgs args)
		{
			bool connected = args.State == ConnectionState.Connected;
			DBG.i(string.Format("Connection {0}", connected));
			lock (_extensions) {
				foreach (IMixInputsExtension extension in _extensions) {
					extension.SetConnectionStatus(connected);
				}
			}
		}

		public override void Dispose()
		{
			lock (_extensions) {
				foreach (IMixInputsExtension extension in _extensions) {
					extension.Dispose();
				}
				_extensions.Clear();
			}
			if (_wrapper != null) {
				_wrapper.ConnectionStatusChanged -= _onConnectionStateFeedback;
				_wrapper.Dispose();
			}
			base.Dispose();
		}
	}
}
