/*
 * Adapts the generic audio-video switcher base to a TCP-connected matrix amplifier. It holds the
 * zone and input counts that a model-specific subclass sets. Initialize builds the TCP transport
 * and a SwitcherProtocol from those counts, wires the protocol's RxOut event to the base, and
 * starts it with the base's driver data. Dispose undoes that wiring before the base is torn down.
 * The counts must be set before Initialize, because they are copied into the protocol only once,
 * when it is built.
 */
using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes
using Crestron.SimplSharpPro;                       				// For Basic SIMPL#Pro classes
using Crestron.SimplSharpPro.CrestronThread;        				// For Threading
using Crestron.SimplSharpPro.Diagnostics;		    				// For System Monitor Access
using Crestron.SimplSharpPro.DeviceSupport;         				// For Generic Device Support
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Extensions;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher;

using SwitcherSolution;

namespace SwitcherSolution
{

    public class Switcher : AAudioVideoSwitcher, ITcp, ISerial
    {

		#region Public Properties

		/// <summary>
		/// Plain backing fields for the counts below; the properties add no checks, so any ushort,
		/// including 0, is accepted.
		/// </summary>
		private ushort _zoneOuputsNumber;
		private ushort _danteInputsNumber;
		private ushort _analogInputsNumber;
		private ushort _spDifInputsNumber;
		private ushort _mixerInputsNumber;

		public ushort ZoneOuputsNumber
		{
			get
			{				
				return _zoneOuputsNumber;
			}
			set
			{
				_zoneOuputsNumber = value;
			}
		}

		public ushort DanteInputsNumber
		{
			get
			{
				return _danteInputsNumber;
			}
			set
			{
				_danteInputsNumber = value;
			}
		}

        public ushort AnalogInputsNumber
        {
			get
			{
				return _analogInputsNumber;
			}
			set
			{
				_analogInputsNumber = value;
			}
		}

		public ushort SpDifInputsNumber
		{
			get
			{
				return _spDifInputsNumber;
			}
			set
			{
				_spDifInputsNumber = value;
			}
		}

        public ushort MixerInputsNumber
		{
			get
			{
				return _mixerInputsNumber;
			}
			set
			{
				_mixerInputsNumber = value;
			}
		}

		#endregion

		/// <summary>
		/// Needs the counts set beforehand; changing the properties after this call does not reach
		/// the protocol, since ushort values are copied into its constructor.
		/// </summary>
		public void Initialize(IPAddress ipAddress, int port)
		{

			// The transport takes the driver's current logging and Rx/Tx debug flags at creation,
			// so flags changed later are not copied here.
			var tcp = new TcpTransport { EnableLogging = EnableLogging, EnableRxDebug = EnableRxDebug, EnableTxDebug = EnableTxDebug };
			tcp.Initialize(ipAddress, port);

			ConnectionTransport = tcp;

			AudioVideoSwitcherProtocol = new SwitcherProtocol(tcp, Id, ipAddress.ToString(), port, ZoneOuputsNumber, AnalogInputsNumber, SpDifInputsNumber, DanteInputsNumber, MixerInputsNumber)
			{
				EnableLogging = InternalEnableLogging,
				CustomLogger = InternalCustomLogger
			};

			// RxOut is attached before the protocol's Initialize, so the handler is already in
			// place when the protocol starts.
			AudioVideoSwitcherProtocol.RxOut += SendRxOut;

			AudioVideoSwitcherProtocol.Initialize(AudioVideoSwitcherData);

        }

		/// <summary>
		/// Detaches SendRxOut before disposing the protocol, and skips both steps when Initialize
		/// never ran and the protocol is still null.
		/// </summary>
		public override void Dispose()
		{

			if (AudioVideoSwitcherProtocol != null)
			{
				AudioVideoSwitcherProtocol.RxOut -= SendRxOut;
				AudioVideoSwitcherProtocol.Dispose();
			}

			base.Dispose();

        }

		/// <summary>
		/// Explicit ITcp implementation that exposes the base Port property through the interface.
		/// </summary>
		int ITcp.Port
		{
			get { return Port; }
		}
	}

}
