using System;
using System.IO;
using System.Linq;
using System.Threading;
using Amplifier;
using Crestron.SimplSharp;
using ExtensionSolution;
using Janus.Crestron.Ashly.FX_MixInputs;
using Janus.Crestron.Blaze.PowerZone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public static class Wait
	{
		public static void Until(Func<bool> condition)
		{
			// Polls every 20 ms for up to 5 seconds, then asserts once more. A condition met
			// exactly at the deadline still passes, and a timeout fails the test.
			DateTime end = DateTime.Now.AddSeconds(5);
			while (!condition() && DateTime.Now < end)
				Thread.Sleep(20);
			Assert.True(condition());
		}
	}

	public class MixInputsTests : IDisposable
	{
		/// <summary>
		/// Port 0 lets the system pick a free port. The field is not readonly because reconnect
		/// tests replace the server on the same port.
		/// </summary>
		private AmplifierServer _amp = new AmplifierServer(0);
		private readonly Platform_Ashly_FX_MixInputs_IP _platform = new Platform_Ashly_FX_MixInputs_IP();

		private Extension page(int mix)
		{
			// Mix n is paired device n-1.
			return (Extension)_platform.PairedDevices[mix - 1].Device;
		}

		private object shown(int mix, string key)
		{
			object value;
			// A key not yet committed gives null. Tests compare with 30.Equals(value), which works
			// on null and on a boxed int.
			page(mix).CommittedProperties.TryGetValue(key, out value);
			return value;
		}

		private void start()
		{
			_platform.Initialize(IPAddress.Parse("127.0.0.1"), _amp.Port);
			Wait.Until(() => Enumerable.Range(1, 4).All(m => page(m).Connected));
		}

		public void Dispose()
		{
			_platform.Dispose();
			_amp.Dispose();
		}

		[Fact]
		public void StartsOnePagePerMixAndFollowsTheConnection()
		{
			start();
			Assert.Equal(4, _platform.PairedDevices.Count);
			Assert.Equal("Mix 3 Input Adjustment", shown(3, "homePageTitle"));
			// Restarting on the same port lets the platform reach the new server at the endpoint
			// it already has.
			int port = _amp.Port;
			_amp.Dispose();
			Wait.Until(() => !page(1).Connected);
			_amp = new AmplifierServer(port);
			Wait.Until(() => page(1).Connected && page(4).Connected);
		}

		[Fact]
		public void PageShowsConfiguredSlidersAndStereoPairs()
		{
			// The level is set before start, so it must arrive through the initial read. With the
			// tests' input map, S/PDIF is IN-5 and dante1 is IN-6.
			_amp.FrontPanel("SET MIX-2.IN-5.LEVEL 30");
			start();
			Wait.Until(() => 30.Equals(shown(2, "spdifInputValue")));
			Assert.Equal(true, shown(2, "analog4InputVisible"));
			Assert.Equal(false, shown(2, "analog5InputVisible"));
			Assert.Equal(true, shown(2, "dante4InputVisible"));
			Assert.Equal(true, shown(2, "danteHeaderVisible"));
			// Stereo can only be set from the front panel. Pairing inputs 1 and 2 hides analog2 on
			// every mix and keeps analog1.
			_amp.FrontPanel("SET IN-12.STEREO 1");
			Wait.Until(() => Enumerable.Range(1, 4).All(m => false.Equals(shown(m, "analog2InputVisible"))));
			Assert.Equal(true, shown(1, "analog1InputVisible"));
		}

		[Fact]
		public void SliderSetsTheLevelAndReportsUpdateOnlyThatMix()
		{
			start();
			Assert.True(page(2).UserChangeProperty("dante1InputValue", 70));
			Wait.Until(() => _amp.FrontPanel("GET MIX-2.IN-6.LEVEL").Contains("+MIX-2.IN-6.LEVEL 70"));
			// The amplifier refuses SET values above 100, so seeing 100 means the driver clamped
			// 150 before sending it.
			Assert.True(page(2).UserChangeProperty("analog1InputValue", 150));
			Wait.Until(() => _amp.FrontPanel("GET MIX-2.IN-1.LEVEL").Contains("+MIX-2.IN-1.LEVEL 100"));
			Assert.False(page(2).UserChangeProperty("noSuchSliderValue", 1));
			_amp.FrontPanel("SET MIX-3.IN-1.LEVEL 20");
			Wait.Until(() => 20.Equals(shown(3, "analog1InputValue")));
			// A report for mix 3 leaves mix 1 at its initial 50.
			Assert.Equal(50, shown(1, "analog1InputValue"));
		}

		[Fact]
		public void DebugCommandChangesWhatIsPrinted()
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				Extension extension = new Extension();
				Janus.Debug.Debug log = new Janus.Debug.Debug("probe");
				// "i" shows info but not debug lines. "off" still lets errors through, "on" shows
				// verbose, and an unknown level prints usage.
				extension.ConsoleCommand("debug i");
				log.d("hidden-d");
				log.i("shown-i");
				extension.ConsoleCommand("debug off");
				log.i("hidden-i");
				log.e("shown-e");
				extension.ConsoleCommand("debug on");
				log.v("shown-v");
				extension.ConsoleCommand("debug loud");
			}
			finally
			{
				Console.SetOut(console);
				// Resets the shared debug level so later tests do not print.
				Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "off" });
			}
			string text = output.ToString();
			Assert.DoesNotContain("hidden", text);
			Assert.Contains("shown-i", text);
			Assert.Contains("shown-e", text);
			Assert.Contains("shown-v", text);
			Assert.Contains("usage", text);
		}

		[Fact]
		public void DisposeEndsTheConnection()
		{
			start();
			Extension first = page(1);
			// Waits for the initial state before disposing, so a late first report is not taken
			// for a change made after dispose.
			Wait.Until(() => _amp.ClientCount == 1 && 50.Equals(shown(1, "analog1InputValue")));
			_platform.Dispose();
			Wait.Until(() => _amp.ClientCount == 0);
			_amp.FrontPanel("SET MIX-1.IN-1.LEVEL 10");
			// Gives a stray report time to arrive before checking that the old page kept 50.
			Thread.Sleep(200);
			Assert.Equal(50, first.CommittedProperties["analog1InputValue"]);
		}

		[Fact]
		public void WrapperMapsChannelsToInputs()
		{
			BlazeWrapper wrapper = new BlazeWrapper();
			wrapper.Initialize("127.0.0.1", (ushort)_amp.Port, 0, 6, 1, 2, 4);
			Assert.Equal(6, wrapper.GetInputFromChannel(105));
			Assert.Equal(7, wrapper.GetInputFromChannel(200));
			Assert.Equal(9, wrapper.GetInputFromChannel(301));
			Assert.True(wrapper.GetInputVisible(105));
			Assert.False(wrapper.GetInputVisible(106));
			Assert.True(wrapper.GetInputVisible(301));
			Assert.False(wrapper.GetInputVisible(302));
			wrapper.Dispose();
		}
	}
}
