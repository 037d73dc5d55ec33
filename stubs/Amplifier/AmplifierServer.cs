/*
 * Stand-in for the zone amplifier, a device: a TCP server on 127.0.0.1 that keeps the amplifier's
 * state and speaks the protocol documented at the top of BlazeWrapper.cs. It has 8 mixes of 13
 * inputs (8 analog, 1 S/PDIF, 4 network), 4 analog stereo pairs, and 8 zones with 17 sources.
 * Every change is reported to every client; GET replies go to the asker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace Amplifier
{
	public class AmplifierServer : IDisposable
	{
		private static readonly Regex COMMAND = new Regex(@"^(GET|SET|INC|DEC|TOGGLE) (\S+)(?: (\S+))?$");
		private readonly SortedDictionary<string, string> _state = new SortedDictionary<string, string>(StringComparer.Ordinal);
		private readonly List<StreamWriter> _clients = new List<StreamWriter>();
		private readonly TcpListener _listener;
		private bool _disposed;

		public AmplifierServer(int port)
		{
			for (int mix = 1; mix <= 8; mix++)
				for (int input = 1; input <= 13; input++)
					_state[string.Format("MIX-{0}.IN-{1}.LEVEL", mix, input)] = "50";
			foreach (string pair in new[] { "12", "34", "56", "78" })
				_state["IN-" + pair + ".STEREO"] = "0";
			_state["POWER"] = "OFF";
			for (int zone = 1; zone <= 8; zone++)
			{
				_state["ZONE-" + zone + ".SOURCE"] = "0";
				_state["ZONE-" + zone + ".VOLUME"] = "50";
				_state["ZONE-" + zone + ".MUTE"] = "0";
			}
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Start();
			new Thread(accept) { IsBackground = true }.Start();
		}

		public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

		public int ClientCount { get { lock (_clients) return _clients.Count; } }

		private void accept()
		{
			try
			{
				while (true)
				{
					TcpClient client = _listener.AcceptTcpClient();
					new Thread(() => serve(client)) { IsBackground = true }.Start();
				}
			}
			catch (Exception)
			{
				// The listener was stopped.
			}
		}

		private void serve(TcpClient client)
		{
			StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
			lock (_clients)
			{
				// A client accepted while the server was being disposed is closed here.
				if (_disposed)
				{
					client.Close();
					return;
				}
				_clients.Add(writer);
			}
			try
			{
				StreamReader reader = new StreamReader(client.GetStream());
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					foreach (string reply in apply(line.Trim(), false))
						send(writer, reply);
				}
			}
			catch (Exception)
			{
				// The client went away, or Dispose closed its stream.
			}
			finally
			{
				lock (_clients)
					_clients.Remove(writer);
				client.Close();
			}
		}

		private void send(StreamWriter writer, string line)
		{
			try
			{
				lock (writer)
					writer.WriteLine(line);
			}
			catch (Exception)
			{
				// A client that went away is removed by its own reader.
			}
		}

		/// <summary>
		/// Applies a line as the front panel would, and gives the replies meant for the panel.
		/// </summary>
		public List<string> FrontPanel(string line)
		{
			return apply(line.Trim(), true);
		}

		/// <summary>
		/// Applies one command. Changes are reported to every client; the returned lines are the
		/// replies for the sender alone.
		/// </summary>
		private List<string> apply(string line, bool frontPanel)
		{
			List<string> replies = new List<string>();
			List<string> changes = new List<string>();
			lock (_state)
			{
				Match m = COMMAND.Match(line);
				string verb = m.Groups[1].Value, key = m.Groups[2].Value, value = m.Groups[3].Value;
				if (m.Success && verb == "GET" && key == "ALL" && !m.Groups[3].Success)
				{
					replies.AddRange(_state.Select(pair => "+" + pair.Key + " " + pair.Value));
				}
				else if (!m.Success || !_state.ContainsKey(key) || m.Groups[3].Success != (verb == "SET"))
				{
					replies.Add("-ERR " + line);
				}
				else if (verb == "GET")
				{
					replies.Add("+" + key + " " + _state[key]);
				}
				else if (verb == "SET" && valid(key, value, frontPanel))
				{
					_state[key] = value;
					changes.Add("+" + key + " " + value);
				}
				else if ((verb == "INC" || verb == "DEC") && key.EndsWith(".VOLUME"))
				{
					int level = Math.Max(0, Math.Min(100, int.Parse(_state[key]) + (verb == "INC" ? 1 : -1)));
					_state[key] = level.ToString();
					changes.Add("+" + key + " " + level);
				}
				else if (verb == "TOGGLE" && key.EndsWith(".MUTE"))
				{
					_state[key] = _state[key] == "1" ? "0" : "1";
					changes.Add("+" + key + " " + _state[key]);
				}
				else
				{
					replies.Add("-ERR " + line);
				}
				List<StreamWriter> clients;
				lock (_clients)
					clients = new List<StreamWriter>(_clients);
				foreach (string change in changes)
					foreach (StreamWriter client in clients)
						send(client, change);
			}
			return frontPanel ? replies.Concat(changes).ToList() : replies;
		}

		private static bool valid(string key, string value, bool frontPanel)
		{
			int number;
			if (key == "POWER")
				return value == "ON" || value == "OFF";
			if (key.EndsWith(".STEREO"))
				return frontPanel && (value == "0" || value == "1");
			if (key.EndsWith(".MUTE"))
				return value == "0" || value == "1";
			int max = key.EndsWith(".SOURCE") ? 17 : 100;
			return int.TryParse(value, out number) && number >= 0 && number <= max && number.ToString() == value;
		}

		public void Dispose()
		{
			_listener.Stop();
			lock (_clients)
			{
				_disposed = true;
				foreach (StreamWriter client in _clients)
					client.BaseStream.Close();
			}
		}
	}
}
