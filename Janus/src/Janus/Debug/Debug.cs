/*
 * Named console logging with four levels: verbose, debug, info and error, in rising order. One
 * threshold is shared by every logger; only errors print until a console command lowers it.
 */
using System;

namespace Janus.Debug
{
	public class Debug
	{
		private const int VERBOSE = 0;
		private const int DEBUG = 1;
		private const int INFO = 2;
		private const int ERROR = 3;
		private const string LEVELS = "vdie";

		private static volatile int _threshold = ERROR;

		/// <summary>
		/// The logger shared by classes that have no name of their own.
		/// </summary>
		public static readonly Debug DBG = new Debug("Janus");

		private readonly string _name;

		public Debug(string name)
		{
			_name = name;
		}

		/// <summary>
		/// Names the logger after the owner's type, in full when fullName is true.
		/// </summary>
		public Debug(object owner, bool fullName)
		{
			_name = fullName ? owner.GetType().FullName : owner.GetType().Name;
		}

		public void v(string message) { print(VERBOSE, message); }
		public void d(string message) { print(DEBUG, message); }
		public void i(string message) { print(INFO, message); }
		public void e(string message) { print(ERROR, message); }

		private void print(int level, string message)
		{
			if (level >= _threshold)
			{
				Console.WriteLine("{0} [{1}] {2}", _name, LEVELS[level], message);
			}
		}

		/// <summary>
		/// "debug on" shows every level, "debug off" only errors, and "debug e|i|d|v" that level
		/// and those above it. Anything else prints the usage.
		/// </summary>
		public static void ConsoleCommand(string[] words)
		{
			string arg = words.Length == 2 ? words[1].ToLower() : "";
			if (arg == "on")
			{
				_threshold = VERBOSE;
			}
			else if (arg == "off")
			{
				_threshold = ERROR;
			}
			else if (arg.Length == 1 && LEVELS.IndexOf(arg[0]) >= 0)
			{
				_threshold = LEVELS.IndexOf(arg[0]);
			}
			else
			{
				Console.WriteLine("usage: debug on|off|e|i|d|v");
				return;
			}
			Console.WriteLine("debug level: {0}", LEVELS[_threshold]);
		}
	}
}
