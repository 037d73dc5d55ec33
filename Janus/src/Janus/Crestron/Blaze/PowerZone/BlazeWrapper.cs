/*
 * The client of the zone amplifier. It keeps one TCP connection, reconnecting a second after a
 * loss until Dispose, caches every value the amplifier reports, and raises an event for each
 * report line.
 *
 * Protocol: ASCII lines over TCP, one message a line.
 * Client to amplifier:
 *   GET ALL                    the amplifier answers with one report line for every value it holds
 *   SET MIX-m.IN-i.LEVEL p     level of input i in mix m, p 0-100
 *   SET POWER ON|OFF
 *   SET ZONE-z.SOURCE i        input i feeds zone z; 0 = none
 *   SET ZONE-z.VOLUME p        p 0-100
 *   INC ZONE-z.VOLUME          one step of 1 up; DEC one step down
 *   GET ZONE-z.VOLUME
 *   SET ZONE-z.MUTE 0|1
 *   TOGGLE ZONE-z.MUTE
 * Front panel only:
 *   SET IN-k.STEREO 0|1        k = 12, 34, 56, 78: analog inputs pair as one stereo input
 * Amplifier to every client, as reply and on any change:
 *   +MIX-m.IN-i.LEVEL p, +IN-k.STEREO 0|1, +POWER ON|OFF, +ZONE-z.SOURCE i, +ZONE-z.VOLUME p,
 *   +ZONE-z.MUTE 0|1
 *   -ERR <line>                for a line it can't read
 * Inputs are numbered analog first, then S/PDIF, then network.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace Janus.Crestron.Blaze.PowerZone
{
	public enum ConnectionState
	{
		Disconnected = 0,
		Connected = 1
	}

	public class ConnectionStatusEventArgs : EventArgs
	{
		public ConnectionState State { get; set; }
	}

	public class MixInputEventArgs : EventArgs
	{
		public ushort Mix { get; set; }
		public ushort Input { get; set; }
		public ushort Value { get; set; }
	}

	public class IntegerEventArgs : EventArgs
	{
		public int Value { get; set; }
	}

	public class StringEventArgs : EventArgs
	{
		public string Value { get; set; }
	}

	public class OutputEventArgs : EventArgs
	{
		public ushort Output { get; set; }
		public ushort Value { get; set; }
	}

	public class BlazeWrapper : IDisposable
	{
		private static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(BlazeWrapper).FullName);
		private const int RECONNECT_DELAY = 1000;
		private static readonly Regex REPORT = new Regex(@"^\+(MIX-(\d+)\.IN-(\d+)\.LEVEL|IN-(\d+)\.STEREO|POWER|ZONE-(\d+)\.(SOURCE|VOLUME|MUTE)) (\w+)$");

		public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;
		public event EventHandler<MixInputEventArgs> MixInputVolumeNativeChanged;
		public event EventHandler<IntegerEventArgs> AnalogIn12IsStereoChanged;
		public event EventHandler<IntegerEventArgs> AnalogIn34IsStereoChanged;
		public event EventHandler<IntegerEventArgs> AnalogIn56IsStereoChanged;
		public event EventHandler<IntegerEventArgs> AnalogIn78IsStereoChanged;
		public event EventHandler<StringEventArgs> PowerStatusChanged;
		public event EventHandler<OutputEventArgs> AudioSwitchChanged;
		public event EventHandler<OutputEventArgs> VolumePercentageChanged;
		public event EventHandler<OutputEventArgs> MuteChanged;

		private string _ip;
		private ushort _port;
		private ushort _zones;
		private ushort _analog;
		private ushort _spdif;
		private ushort _dante;
		private ushort _mixer;

		private readonly Dictionary<string, int> _levels = new Dictionary<string, int>();
		private readonly bool[] _stereo = new bool[4];
		private readonly Dictionary<ushort, int> _zoneSource = new Dictionary<ushort, int>();
		private readonly Dictionary<ushort, int> _zoneVolume = new Dictionary<ushort, int>();

		private readonly object _lock = new object();
		private readonly ManualResetEvent _stop = new ManualResetEvent(false);
		private TcpClient _client;
		private StreamWriter _writer;
		private volatile bool _disposed;
		private Thread _thread;

		public string IntegrationID { get; set; }
		public bool Connected { get; private set; }

		/// <summary>
		/// Stores the counts and starts connecting in the background.
		/// </summary>
		public void Initialize(string ip, ushort port, ushort zones, ushort analog, ushort spdif, ushort dante, ushort mixer)
		{
			_ip = ip;
			_port = port;
			_zones = zones;
			_analog = analog;
			_spdif = spdif;
			_dante = dante;
			_mixer = mixer;
			_thread = new Thread(run) { IsBackground = true, Name = "BlazeWrapper " + ip };
			_thread.Start();
		}

		#region Connection

		private void run()
		{
			while (!_disposed)
			{
				try
				{
					using (TcpClient client = new TcpClient())
					{
						client.Connect(_ip, _port);
						StreamReader reader = new StreamReader(client.GetStream());
						lock (_lock)
						{
							if (_disposed)
								return;
							_client = client;
							_writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
						}
						setConnected(true);
						send("GET ALL");
						string line;
						while ((line = reader.ReadLine()) != null)
						{
							handleLine(line);
						}
					}
				}
				catch (Exception e)
				{
					if (!_disposed)
						DBG.d("connection: " + e.Message);
				}
				lock (_lock)
				{
					_client = null;
					_writer = null;
				}
				setConnected(false);
				_stop.WaitOne(RECONNECT_DELAY);
			}
		}

		private void setConnected(bool connected)
		{
			if (Connected == connected)
				return;
			Connected = connected;
			DBG.i(string.Format("{0}:{1} connected {2}", _ip, _port, connected));
			raise(ConnectionStatusChanged, new ConnectionStatusEventArgs {
				State = connected ? ConnectionState.Connected : ConnectionState.Disconnected });
		}

		private void send(string line)
		{
			lock (_lock)
			{
				if (_writer == null)
				{
					DBG.e("not connected, dropped: " + line);
					return;
				}
				DBG.v("TX " + line);
				try
				{
					_writer.WriteLine(line);
				}
				catch (IOException e)
				{
					DBG.e("send failed: " + e.Message);
				}
			}
		}

		private void raise<T>(EventHandler<T> handler, T args)
		{
			if (handler != null)
				handler(this, args);
		}

		/// <summary>
		/// Caches the reported value, then raises its event. A handler's fault is logged and does
		/// not end the connection.
		/// </summary>
		private void handleLine(string line)
		{
			DBG.v("RX " + line);
			Match m = REPORT.Match(line);
			if (!m.Success)
			{
				DBG.e("amplifier: " + line);
				return;
			}
			try
			{
				string value = m.Groups[7].Value;
				if (m.Groups[2].Success)
				{
					ushort mix = ushort.Parse(m.Groups[2].Value);
					ushort input = ushort.Parse(m.Groups[3].Value);
					lock (_levels)
						_levels[mix + "." + input] = int.Parse(value);
					raise(MixInputVolumeNativeChanged, new MixInputEventArgs { Mix = mix, Input = input, Value = ushort.Parse(value) });
				}
				else if (m.Groups[4].Success)
				{
					int pair = "12345678".IndexOf(m.Groups[4].Value) / 2;
					_stereo[pair] = value == "1";
					EventHandler<IntegerEventArgs>[] events = { AnalogIn12IsStereoChanged, AnalogIn34IsStereoChanged, AnalogIn56IsStereoChanged, AnalogIn78IsStereoChanged };
					raise(events[pair], new IntegerEventArgs { Value = int.Parse(value) });
				}
				else if (m.Groups[5].Success)
				{
					ushort zone = ushort.Parse(m.Groups[5].Value);
					OutputEventArgs args = new OutputEventArgs { Output = zone, Value = ushort.Parse(value) };
					switch (m.Groups[6].Value)
					{
						case "SOURCE":
							lock (_zoneSource)
								_zoneSource[zone] = args.Value;
							raise(AudioSwitchChanged, args);
							break;
						case "VOLUME":
							lock (_zoneVolume)
								_zoneVolume[zone] = args.Value;
							raise(VolumePercentageChanged, args);
							break;
						default:
							raise(MuteChanged, args);
							break;
					}
				}
				else
				{
					raise(PowerStatusChanged, new StringEventArgs { Value = value });
				}
			}
			catch (Exception e)
			{
				DBG.e(string.Format("handling '{0}': {1}", line, e));
			}
		}

		#endregion
		#region Mix inputs

		/// <summary>
		/// Channel keys: analog 100+k, S/PDIF 200, network 300+k. An analog input is hidden when it
		/// is the second input of a stereo pair.
		/// </summary>
		public bool GetInputVisible(ushort channel)
		{
			if (channel >= 100 && channel < 200)
			{
				int k = channel - 100;
				return k < _analog && !(k % 2 == 1 && k / 2 < _stereo.Length && _stereo[k / 2]);
			}
			if (channel == 200)
				return _spdif >= 1;
			if (channel >= 300 && channel < 400)
				return channel - 300 < _dante;
			return false;
		}

		/// <summary>
		/// The device input for a channel key, e.g. with 4 analog and 1 S/PDIF input, 301 gives 7.
		/// An unknown key gives 0.
		/// </summary>
		public int GetInputFromChannel(ushort channel)
		{
			if (channel >= 100 && channel < 200)
				return channel - 100 + 1;
			if (channel == 200)
				return _analog + 1;
			if (channel >= 300 && channel < 400)
				return _analog + _spdif + channel - 300 + 1;
			return 0;
		}

		public int GetMixInputVolumePercentage(ushort mix, ushort input)
		{
			int level;
			lock (_levels)
				return _levels.TryGetValue(mix + "." + input, out level) ? level : 0;
		}

		public void SetMixInputVolumePercentageLevel(ushort mix, ushort input, ushort gain)
		{
			send(string.Format("SET MIX-{0}.IN-{1}.LEVEL {2}", mix, input, gain));
		}

		#endregion
		#region Zones

		public void SetPower(ushort on)
		{
			send(on == 1 ? "SET POWER ON" : "SET POWER OFF");
		}

		/// <summary>
		/// Input 0 leaves the zone without a source. The cache takes the new source at once, so
		/// that AlignPower right after sees it.
		/// </summary>
		public void SetOutputToInput(ushort output, int input)
		{
			lock (_zoneSource)
				_zoneSource[output] = input;
			send(string.Format("SET ZONE-{0}.SOURCE {1}", output, input));
		}

		/// <summary>
		/// Powers on when any zone has a source, and off when none has.
		/// </summary>
		public void AlignPower()
		{
			bool any;
			lock (_zoneSource)
				any = new List<int>(_zoneSource.Values).Exists(input => input != 0);
			SetPower((ushort)(any ? 1 : 0));
		}

		public int GetVolumePercentage(ushort output)
		{
			int level;
			lock (_zoneVolume)
				return _zoneVolume.TryGetValue(output, out level) ? level : 0;
		}

		public void StepVolumeUp(ushort output)
		{
			send(string.Format("INC ZONE-{0}.VOLUME", output));
		}

		public void StepVolumeDown(ushort output)
		{
			send(string.Format("DEC ZONE-{0}.VOLUME", output));
		}

		/// <summary>
		/// Asks for the zone's volume, so the level it stopped at is reported.
		/// </summary>
		public void VolumeStop(ushort output)
		{
			send(string.Format("GET ZONE-{0}.VOLUME", output));
		}

		public void SetVolumePercentageLevel(ushort output, ushort level)
		{
			send(string.Format("SET ZONE-{0}.VOLUME {1}", output, level));
		}

		public void MuteOn(ushort output)
		{
			send(string.Format("SET ZONE-{0}.MUTE 1", output));
		}

		public void MuteOff(ushort output)
		{
			send(string.Format("SET ZONE-{0}.MUTE 0", output));
		}

		public void MuteToggle(ushort output)
		{
			send(string.Format("TOGGLE ZONE-{0}.MUTE", output));
		}

		#endregion

		/// <summary>
		/// Ends the connection and stops reconnecting.
		/// </summary>
		public void Dispose()
		{
			_disposed = true;
			_stop.Set();
			lock (_lock)
			{
				if (_client != null)
					_client.Close();
			}
			if (_thread != null)
				_thread.Join(2000);
			Connected = false;
		}
	}
}
