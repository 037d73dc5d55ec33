/*
 * The host's part, as the control system would do it and no more: `example <ip> <port>` starts the
 * mix-input platform and the zone switcher against the amplifier at that address, then reads
 * commands from standard input. Type "help" for the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;
using Janus.Crestron.Ashly.FX_MixInputs;
using Janus.Crestron.Ashly.FX_8_Zone.IP;
using ExtensionSolution;
using SwitcherSolution;

namespace Example
{
	/// <summary>
	/// Console host for the mix-input platform and the zone switcher: both start against the same
	/// address and port, each typed line runs one command, and end of input or "quit" disposes the
	/// switcher first and then the platform.
	/// </summary>
	public static class Program
	{
		private const string HELP = "commands: page <mix> | slider <mix> <sliderId> <value> | power on|off|toggle"
			+ " | route <inputId>|- <outputId> | volume <OUTPUT#n> <percent> | up|down <OUTPUT#n>"
			+ " | mute <OUTPUT#n> on|off|toggle | state | debug on|off|e|i|d|v | quit";

		private static Platform_Ashly_FX_MixInputs_IP _platform;
		private static AVSwitch_Ashly_FX_8_Zone_IP _switcher;

		public static int Main(string[] args)
		{
			int port;
			if (args.Length != 2 || !int.TryParse(args[1], out port))
			{
				Console.Error.WriteLine("usage: example <ip> <port>");
				return 2;
			}
			IPAddress address = IPAddress.Parse(args[0]);
			_platform = new Platform_Ashly_FX_MixInputs_IP();
			_platform.Initialize(address, port);
			_switcher = new AVSwitch_Ashly_FX_8_Zone_IP();
			_switcher.Initialize(address, port);
			Console.WriteLine(HELP);

			string line;
			// The loop also ends when standard input closes (ReadLine gives null), so piped input
			// needs no trailing "quit".
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				// Splits only on spaces and drops empty entries, so "page   2" still gives two
				// words.
				string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
					continue;
				try
				{
					// run gives false for an unknown verb or a wrong word count, and that prints
					// the help text. A word that is not a number throws FormatException, which is
					// caught below.
					if (!run(line.Trim(), words))
						Console.WriteLine("error: " + line.Trim() + " (" + HELP + ")");
				}
				catch (FormatException)
				{
					Console.WriteLine("error: not a number in: " + line.Trim());
				}
			}
			_switcher.Dispose();
			_platform.Dispose();
			return 0;
		}

		/// <summary>
		/// Casts the switcher's protocol to SwitcherProtocol to reach its concrete members. The
		/// cast throws if the switcher holds another protocol type.
		/// </summary>
		private static SwitcherProtocol protocol
		{
			get { return (SwitcherProtocol)_switcher.AudioVideoSwitcherProtocol; }
		}

		private static bool run(string line, string[] words)
		{
			// The lookup runs for every command, but only volume, up, down and mute use it. They
			// fail when no extender has that identifier.
			AudioVideoExtender output = words.Length >= 2 ? protocol.GetExtenderByApiIdentifier(words[1]) : null;
			// The verb and the word count form one key. For example, "slider 2 analog1Input 40"
			// gives "slider/4". A known verb with the wrong count falls out of the switch and
			// returns false, unless the verb is debug.
			switch (words[0] + "/" + words.Length)
			{
				case "page/2":
					return printPage(page(words[1]));
				case "slider/4":
					Extension extension = page(words[1]);
					// The page property key is the slider id plus "Value", so "analog1Input" sets
					// "analog1InputValue". This gives false for a mix that does not exist or a key
					// the page lacks.
					return extension != null && extension.UserChangeProperty(words[2] + "Value", int.Parse(words[3]));
				case "power/2":
					if (words[1] == "on") protocol.PowerOn();
					else if (words[1] == "off") protocol.PowerOff();
					else if (words[1] == "toggle") protocol.PowerToggle();
					else return false;
					return true;
				case "route/3":
					// "-" is passed as a null input, which clears the output's route.
					protocol.RouteAudioInput(words[1] == "-" ? null : words[1], words[2]);
					return true;
				case "volume/3":
					if (output == null) return false;
					protocol.ExtenderSetVolume(output, uint.Parse(words[2]));
					return true;
				case "up/2":
					if (output == null) return false;
					// Press and release are sent back to back, so each "up" is one step.
					protocol.ExtenderPressVolumeUp(output);
					protocol.ExtenderReleaseVolumeUp(output);
					return true;
				case "down/2":
					if (output == null) return false;
					protocol.ExtenderPressVolumeDown(output);
					protocol.ExtenderReleaseVolumeDown(output);
					return true;
				case "mute/3":
					if (output == null) return false;
					if (words[2] == "on") protocol.ExtenderMuteOn(output);
					else if (words[2] == "off") protocol.ExtenderMuteOff(output);
					else if (words[2] == "toggle") protocol.ExtenderMute(output);
					else return false;
					return true;
				case "state/1":
					printState();
					return true;
			}
			// Debug takes any word count. The whole trimmed line goes to the first mix page and to
			// the switcher protocol.
			if (words[0] != "debug")
				return false;
			page("1").ConsoleCommand(line);
			protocol.ConsoleCommand(line);
			return true;
		}

		private static Extension page(string mix)
		{
			// Mix numbers start at 1. "0" or a number past the paired device count gives null, and
			// the caller reports that as an error.
			int index = int.Parse(mix) - 1;
			if (index < 0 || index >= _platform.PairedDevices.Count)
				return null;
			return (Extension)_platform.PairedDevices[index].Device;
		}

		/// <summary>
		/// Shows a page as the host does after Commit: its bound properties by key.
		/// </summary>
		private static bool printPage(Extension extension)
		{
			if (extension == null)
				return false;
			// Reads the snapshot from the last Commit, so values changed since then are not shown
			// yet.
			IDictionary<string, object> page = extension.CommittedProperties;
			object title;
			page.TryGetValue("homePageTitle", out title);
			Console.WriteLine("{0} - connected {1}", title, extension.Connected);
			// Each key ending in "Value" is one slider, for example "analog1InputValue" becomes
			// "analog1Input". The indexer below expects a matching "...Visible" key. The ??
			// defaults cover properties whose value has not been set yet.
			foreach (string key in page.Keys.Where(k => k.EndsWith("Value")))
			{
				string slider = key.Substring(0, key.Length - "Value".Length);
				Console.WriteLine("  {0,-13} visible {1,-5} value {2}", slider, page[slider + "Visible"] ?? false, page[key] ?? 0);
			}
			object header;
			page.TryGetValue("danteHeaderVisible", out header);
			Console.WriteLine("  network header visible {0}", header ?? false);
			return true;
		}

		private static void printState()
		{
			Console.WriteLine("power {0}, connected {1}", protocol.PowerIsOn, protocol.IsConnected);
			// Walks the outputs listed in the driver data and fetches each one's live extender by
			// its API identifier, which holds the reported source, volume and mute.
			foreach (ExtenderData data in _switcher.AudioVideoSwitcherData.Outputs)
			{
				AudioVideoExtender extender = protocol.GetExtenderByApiIdentifier(data.ApiIdentifier);
				Console.WriteLine("  {0}: source {1}, volume {2}, muted {3}", extender.ApiIdentifier,
					extender.AudioSourceExtenderId ?? "-", extender.VolumePercent, extender.Muted);
			}
		}
	}
}
