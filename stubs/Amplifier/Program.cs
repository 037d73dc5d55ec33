/*
 * Stand-in amplifier, a device: `Amplifier <port>` serves the protocol on 127.0.0.1. Lines typed
 * on standard input are applied as the front panel would send them (e.g. SET IN-12.STEREO 1) and
 * reported to every client. It runs until killed, also when standard input is closed.
 */
using System;
using System.Threading;

namespace Amplifier
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port;
			if (args.Length != 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: Amplifier <port>");
				return 2;
			}
			AmplifierServer server = new AmplifierServer(port);
			Console.WriteLine("stand-in amplifier on 127.0.0.1:{0}", server.Port);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				foreach (string reply in server.FrontPanel(line))
					Console.WriteLine(reply);
			}
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
