using System;
using System.Threading;
using Amplifier;
using Crestron.SimplSharp;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;
using Janus.Crestron.Ashly.FX_8_Zone.IP;
using SwitcherSolution;
using Xunit;

namespace Tests
{
	public class SwitcherTests : IDisposable
	{
		private AmplifierServer _amp = new AmplifierServer(0);
		private readonly AVSwitch_Ashly_FX_8_Zone_IP _switcher = new AVSwitch_Ashly_FX_8_Zone_IP();

		private SwitcherProtocol protocol
		{
			get { return (SwitcherProtocol)_switcher.AudioVideoSwitcherProtocol; }
		}

		private AudioVideoExtender output(int n)
		{
			return protocol.GetExtenderByApiIdentifier("OUTPUT#" + n);
		}

		private bool amp(string report)
		{
			// GET ALL gives one "+KEY VALUE" line per key. List.Contains matches whole lines, so
			// the report must be exact.
			return _amp.FrontPanel("GET ALL").Contains(report);
		}

		private void start()
		{
			_switcher.Initialize(IPAddress.Parse("127.0.0.1"), _amp.Port);
			Wait.Until(() => protocol.IsConnected);
			// Waiting for the initial volume of 50 ensures the first read has been applied before
			// commands run.
			Wait.Until(() => output(1).VolumePercent == 50);
		}

		public void Dispose()
		{
			_switcher.Dispose();
			_amp.Dispose();
		}

		[Fact]
		public void ReportsConnectedAfterStartAndFollowsLossAndReturn()
		{
			_switcher.Initialize(IPAddress.Parse("127.0.0.1"), _amp.Port);
			Wait.Until(() => protocol.IsConnected);
			int port = _amp.Port;
			_amp.Dispose();
			Wait.Until(() => !protocol.IsConnected);
			_amp = new AmplifierServer(port);
			Wait.Until(() => protocol.IsConnected);
		}

		[Fact]
		public void PowerReachesTheAmplifier()
		{
			start();
			protocol.PowerOn();
			Wait.Until(() => protocol.PowerIsOn);
			protocol.PowerToggle();
			Wait.Until(() => !protocol.PowerIsOn && amp("+POWER OFF"));
		}

		[Fact]
		public void RouteSetsTheSourceAndAlignsPower()
		{
			start();
			Assert.Equal(8, protocol.zoneOutputs);
			protocol.RouteAudioInput("input3", "output2");
			Wait.Until(() => output(2).AudioSourceExtenderId == "input3" && protocol.PowerIsOn);
			// An unknown input or output sends nothing, so zone 2 keeps source 3.
			protocol.RouteAudioInput("input99", "output2");
			protocol.RouteAudioInput("input1", "output99");
			Thread.Sleep(200);
			Assert.True(amp("+ZONE-2.SOURCE 3"));
			protocol.RouteAudioInput(null, "output2");
			// Clearing the only routed zone also turns power off.
			Wait.Until(() => output(2).AudioSourceExtenderId == null && !protocol.PowerIsOn);
		}

		[Fact]
		public void VolumeStepsOrSetsAndFollowsReports()
		{
			start();
			protocol.ExtenderSetVolume(output(1), 49);
			Wait.Until(() => output(1).VolumePercent == 49);
			protocol.ExtenderSetVolume(output(1), 80);
			Wait.Until(() => output(1).VolumePercent == 80);
			// Press and release are one step: 80 goes to 81, then back to 80 after the down step.
			protocol.ExtenderPressVolumeUp(output(1));
			protocol.ExtenderReleaseVolumeUp(output(1));
			Wait.Until(() => output(1).VolumePercent == 81);
			protocol.ExtenderPressVolumeDown(output(1));
			protocol.ExtenderReleaseVolumeDown(output(1));
			Wait.Until(() => output(1).VolumePercent == 80 && amp("+ZONE-1.VOLUME 80"));
		}

		[Fact]
		public void MuteReachesTheAmplifier()
		{
			start();
			protocol.ExtenderMuteOn(output(3));
			Wait.Until(() => output(3).Muted);
			// ExtenderMute toggles, so two calls go from muted to unmuted and back.
			protocol.ExtenderMute(output(3));
			Wait.Until(() => !output(3).Muted && amp("+ZONE-3.MUTE 0"));
			protocol.ExtenderMute(output(3));
			Wait.Until(() => output(3).Muted);
			protocol.ExtenderMuteOff(output(3));
			Wait.Until(() => !output(3).Muted);
		}

		[Fact]
		public void DisposeEndsTheConnection()
		{
			start();
			_switcher.Dispose();
			Wait.Until(() => _amp.ClientCount == 0);
			_amp.FrontPanel("SET ZONE-1.VOLUME 10");
			Thread.Sleep(200);
			// The literal 50u matches VolumePercent's uint type for Assert.Equal.
			Assert.Equal(50u, output(1).VolumePercent);
		}
	}
}
