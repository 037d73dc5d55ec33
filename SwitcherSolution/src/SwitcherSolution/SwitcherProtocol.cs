/*
 * Drives the amplifier through a BlazeWrapper object rather than through the transport given to
 * the base class, which the constructor stops. Commands arrive with extender ApiIdentifiers such
 * as "OUTPUT#3" or route ids such as "input5". The lookup tables turn these into numbers for the
 * wrapper. Wrapper events bring back numbers, which are turned into identifiers to update the
 * matching extender's source, volume or mute state. Initialize must run before any command, since
 * it creates the wrapper. It also starts a one-shot timer that reports the wrapper's connection
 * state to the base.
 */
using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes

#region CrestronUsing
using Crestron.RAD.Common.Exceptions;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Attributes.ProAV;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;
using System.Collections.Generic;
using Crestron.RAD.Common.ExtensionMethods;
#endregion
using Crestron.SimplSharp.CrestronSockets;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharpPro.DeviceSupport;
using System.Linq;
using Crestron.SimplSharpPro.CrestronThread;
using Janus.Crestron.Blaze.PowerZone;
using Janus.Timer;

using Debug = Janus.Debug.Debug;

namespace SwitcherSolution
{
	public class SwitcherProtocol : AAudioVideoSwitcherProtocol
	{

		protected static readonly Debug DBG = Debug.DBG;

        #region Convenience Console Commands

        /// <summary>
        /// Splits on spaces and passes the whole word array on only when the first word contains
        /// "debug" in any case, e.g. "DEBUG on"; an empty command yields one empty word and does
        /// nothing.
        /// </summary>
        public void ConsoleCommand(SimplSharpString cmd)
        {

			var command = cmd.ToString().Split(' ');
			if (command[0].ToLower().Contains("debug"))
			{
				Debug.ConsoleCommand(command);
			}

        }

		#endregion

		/// <summary>
		/// Route ids from RouteAudioInput map to device input numbers; an id not listed makes the
		/// indexer throw, which RouteAudioInput catches and logs.
		/// </summary>
		protected Dictionary<string, ushort> inputLookup = new Dictionary<string, ushort>()
        {
            {"input1", 1},
            {"input2", 2},
            {"input3", 3},
            {"input4", 4},
            {"input5", 5},
            {"input6", 6},
            {"input7", 7},
            {"input8", 8},
            {"input9", 9},
			{"input10", 10},
            {"input11", 11},
            {"input12", 12},
            {"input13", 13},
            {"input14", 14},
            {"input15", 15},
            {"input16", 16},
            {"input17", 17}
        };

        /// <summary>
        /// Route output ids map to device output numbers in the same way as the inputs.
        /// </summary>
        protected Dictionary<string, ushort> outputLookup = new Dictionary<string, ushort>()
        {
            {"output1", 1},
            {"output2", 2},
            {"output3", 3},
            {"output4", 4},
            {"output5", 5},
            {"output6", 6},
            {"output7", 7},
            {"output8", 8},
            {"output9", 9},
			{"output10", 10},
            {"output11", 11},
            {"output12", 12},
            {"output13", 13},
            {"output14", 14},
            {"output15", 15},
            {"output16", 16},
            {"output17", 17}
        };

        /// <summary>
        /// Used both ways: indexed by key when an extender command needs its output number, and
        /// searched by value when feedback gives an output number.
        /// </summary>
        protected Dictionary<string, ushort> OutputApiIdentifierLookup = new Dictionary<string, ushort>()
        {			
            { "OUTPUT#1", 1 },
            { "OUTPUT#2", 2 },
            { "OUTPUT#3", 3 },
            { "OUTPUT#4", 4 },
            { "OUTPUT#5", 5 },
            { "OUTPUT#6", 6 },
            { "OUTPUT#7", 7 },
            { "OUTPUT#8", 8 },
            { "OUTPUT#9", 9 },
            { "OUTPUT#10", 10 },
            { "OUTPUT#11", 11 },
            { "OUTPUT#12", 12 },
            { "OUTPUT#13", 13 },
            { "OUTPUT#14", 14 },
            { "OUTPUT#15", 15 },
            { "OUTPUT#16", 16 },
            { "OUTPUT#17", 17 }
		};

        /// <summary>
        /// Used only in reverse, to turn an input number from routing feedback into the source
        /// extender's identifier.
        /// </summary>
        protected Dictionary<string, ushort> InputApiIdentifierLookup = new Dictionary<string, ushort>()
        {			
            { "INPUT#1", 1 },
            { "INPUT#2", 2 },
            { "INPUT#3", 3 },
            { "INPUT#4", 4 },
            { "INPUT#5", 5 },
            { "INPUT#6", 6 },
            { "INPUT#7", 7 },
            { "INPUT#8", 8 },
            { "INPUT#9", 9 },
            { "INPUT#10", 10 },
            { "INPUT#11", 11 },
            { "INPUT#12", 12 },
            { "INPUT#13", 13 },
            { "INPUT#14", 14 },
            { "INPUT#15", 15 },
            { "INPUT#16", 16 },
            { "INPUT#17", 17 }
		};

		/// <summary>
		/// Pending one-shot timer for the first connection report; null once it has fired.
		/// </summary>
		private AsyncTimer _connectedTimer;
        /// <summary>
        /// Created in Initialize; every command method dereferences it, so none may be called
        /// before Initialize.
        /// </summary>
        public BlazeWrapper instance;

		protected string _ipAddress;
		protected int _port;

		/// <summary>
		/// Defaults only; the constructor overwrites all five with the values passed in.
		/// </summary>
		public ushort zoneOutputs = 4;
		public ushort danteInputs = 4;
		public ushort analogInputs = 4;
		public ushort spDifInputs = 1;
		public ushort mixerInputs = 4;

		/// <summary>
		/// Stores the address and port for the wrapper, which gets them in Initialize; the
		/// transport given to the base is stopped, so device traffic in this class goes through the
		/// wrapper.
		/// </summary>
		public SwitcherProtocol(TcpTransport transport, byte id, string ipAddress, int port, ushort zoneNumbers, ushort analogInputsNumbers, ushort spDifInputsNumbers, ushort danteInputsNumbers, ushort mixerInputsNumbers) : base(transport, id)
		{
			_ipAddress = ipAddress;
			_port = port;

			transport.Stop();

			zoneOutputs = zoneNumbers;
			danteInputs = danteInputsNumbers;
			spDifInputs = spDifInputsNumbers;
			analogInputs = analogInputsNumbers;
			mixerInputs = mixerInputsNumbers;
        }

        /// <summary>
        /// The wrapper is created and subscribed only once, so a repeat call does not add duplicate
        /// handlers, but it still restarts the connection timer.
        /// </summary>
        public override void Initialize(object driverData)
		{

			base.Initialize(driverData);

			if (instance == null)
			{
				instance = new BlazeWrapper();

				// Handlers are attached before the wrapper's Initialize so that events it raises
				// while starting are not lost.
				instance.ConnectionStatusChanged += _onConnectionStateFeedback;
				instance.PowerStatusChanged += _onPowerFeedback;
				instance.AudioSwitchChanged += _onOutputToInputFeedback;
				instance.VolumePercentageChanged += _onVolumeFeedback;
				instance.MuteChanged += _onMuteFeedback;

				instance.Initialize(_ipAddress, (ushort)_port, zoneOutputs, analogInputs, spDifInputs, danteInputs, mixerInputs);
			}

			startConnectionChangedTimer();
		}

        /// <summary>
        /// Stops any timer still pending before creating a new one, so only one report is queued at
        /// a time.
        /// </summary>
        private void startConnectionChangedTimer()
        {
            if (_connectedTimer != null)
            {
                _connectedTimer.Stop();
            }
            _connectedTimer = new AsyncTimer("ConnectionStatusChanged");
            _connectedTimer.Callback = ConnectionChanged;
            _connectedTimer.CreateTimer(1000);
        }

        /// <summary>
        /// Pushes the wrapper's current Connected value to the base, then stops and clears the
        /// timer so it reports only once per start.
        /// </summary>
        protected void ConnectionChanged(AsyncTimer firedBy)
        {
            ConnectionChanged(instance.Connected);

            if (_connectedTimer != null)
            {
                _connectedTimer.Stop();
                _connectedTimer = null;
            }
		}

		protected override void ConnectionChanged(bool connected)
		{
			DBG.i(string.Format("ConnectionChanged: {0}", connected));
			base.ConnectionChanged (connected);
		}

		private void _onConnectionStateFeedback(object sender, ConnectionStatusEventArgs args)
        {
			// Only Connected counts as connected; every other state as disconnected.
			ConnectionChanged(args.State == ConnectionState.Connected);
		}

        private void _onPowerFeedback(object sender, StringEventArgs args)
        {
            // Only the exact text "ON" sets power on; "on", "OFF" or anything else sets it off.
            var state = (args.Value.ToString() == "ON");

            DBG.i("_onPowerFeedback  state " + state);
            PowerIsOn = state;
        }

        /// <summary>
        /// Reverse-searches both tables by number, e.g. output 3, input 5 gives "OUTPUT#3" and
        /// "INPUT#5". A number with no entry gives a default pair whose Key is null.
        /// </summary>
        private void _onOutputToInputFeedback(object sender, OutputEventArgs args)
        {
            var output = args.Output;
            var input = args.Value;

            DBG.i("_onOutputToInputFeedback  out " + output + " <- in " + input);

            var inputLocation = InputApiIdentifierLookup.FirstOrDefault(x => x.Value.Equals(input));
            var audioSourceExtenderId = inputLocation.Key;

            var outputLocation = OutputApiIdentifierLookup.FirstOrDefault(x => x.Value.Equals(output));
            var apiId = outputLocation.Key;

            // Feedback for an output number not in the table is dropped.
            if (!apiId.HasValue()) return;

            // The input key is checked before the lookup, and with no source extender the output
            // gets a null source id.
            var audioSourceExtender = audioSourceExtenderId.HasValue() ? GetExtenderByApiIdentifier(audioSourceExtenderId) : null;
            var outputExtender = GetExtenderByApiIdentifier(apiId);

            if(outputExtender != null)
            {

                var sourceExtenderId = audioSourceExtender == null ? null : audioSourceExtender.Id;

                DBG.i("AudioSourceExtenderId  out " + outputExtender.Id + " <- in " + sourceExtenderId);

                outputExtender.AudioSourceExtenderId = sourceExtenderId;

            }

        }

        private void _onVolumeFeedback(object sender, OutputEventArgs args)
        {
            var output = args.Output;
            var level = args.Value;

            DBG.i("_onOutputToInputFeedback  out " + output + " <- level " + level);

            // The output number is turned into its identifier the same way as in routing feedback,
            // e.g. output 2 with value 45 sets "OUTPUT#2" to 45 percent.
            var outputLocation = OutputApiIdentifierLookup.FirstOrDefault(x => x.Value.Equals(output));
            var apiId = outputLocation.Key;

            if (!apiId.HasValue()) return;

            var outputExtender = GetExtenderByApiIdentifier(apiId);

            if (outputExtender == null) return;

            DBG.i(string.Format("_onVolumeFeedback - outputExtender : {0} - level : {1}", outputExtender.ApiIdentifier, level.ToString()));

            outputExtender.VolumePercent = level;

        }

        private void _onMuteFeedback(object sender, OutputEventArgs args)
        {
            var output = args.Output;
            var state = args.Value;

            DBG.d(string.Format("_onMuteFeedback output {0} - state {1}", output, state));

            // The identifier is built by formatting rather than from the lookup table, so any
            // output number produces an "OUTPUT#n" string.
            var outputApiId = string.Format("OUTPUT#{0}", output.ToString());

            DBG.v(string.Format("_onMuteFeedback - outputApiId : {0}", outputApiId));

            if (outputApiId.HasValue())
            {
                var outputExtender = GetExtenderByApiIdentifier(outputApiId);
                if (outputExtender == null) return;
                // Only a value of 1 counts as muted; 0 or any other value unmutes the extender.
                outputExtender.Muted = (state == 1);

                DBG.v(string.Format("_onMuteFeedback - outputExtender : {0} - state : {1}", outputExtender.ApiIdentifier, (state == 1)));
            }

        }

        public override void PowerOn()
        {
            DBG.i("PowerOn");
            // Power is sent as 1 for on and 0 for off.
            instance.SetPower(1);
        }

        public override void PowerOff()
        {
            DBG.i("PowerOff");
            instance.SetPower(0);
        }

        public override void PowerToggle()
        {
			DBG.i("PowerToggle");
			// Chooses the command from the cached PowerIsOn, which only _onPowerFeedback updates,
			// so before the first power report it uses the base's starting value.
			if (PowerIsOn)
			{
				PowerOff();
			}
			else
			{
				PowerOn();
			}
        }

        public override void RouteVideoInput(string inputId, string outputId)
        {
            DBG.i("RouteVideoInput, inputId ====> " + inputId + " , outputId ====> " + outputId);
        }

        public override void RouteAudioInput(string inputId, string outputId)
        {
            DBG.i("RouteAudioInput, inputId ====> " + inputId + " , outputId ====> " + outputId);

            try
            {
                // A null or empty inputId is sent as input 0, and other ids go through the lookup;
                // e.g. "input3" to "output2" calls SetOutputToInput(2, 3). An unknown or null id
                // throws, and the catch logs it.
                instance.SetOutputToInput(outputLookup[outputId], string.IsNullOrEmpty(inputId) ? 0 : inputLookup[inputId]);
                // Runs after every successful route, and is skipped when the route itself throws.
                instance.AlignPower();
            }
            catch
            {
				DBG.e("RouteAudioInput - Invalid , inputId ====> " + inputId + " , outputId ====> " + outputId);
            }
        }

        // Extender Commands
        public override void ExtenderSetVolume(AudioVideoExtender extender, uint volume)
        {

			DBG.i(string.Format("Extender {0} to Volume {1}%", extender.ApiIdentifier, volume.ToString()));

            try
            { 

                // Looks up the extender's output number first; an identifier not in the table
                // throws and is logged by the catch below.
                var output = OutputApiIdentifierLookup[extender.ApiIdentifier];
                var currentMeterLevel = instance.GetVolumePercentage(output);

                // A request exactly one away from the current level becomes one step, e.g. current
                // 40, asked 41 steps up, asked 39 steps down. Asked 45, or the same 40 (delta 0),
                // sends the level directly.
                int delta = System.Math.Abs((int)volume - currentMeterLevel);

                if (delta == 1)
                {
                    if (volume > currentMeterLevel)
                    {
                        instance.StepVolumeUp(output);
                    }
                    else
                    {
                        instance.StepVolumeDown(output);
                    }
                }
                else
                {
           
                    instance.SetVolumePercentageLevel(output, (ushort)volume);

                }
            }
			catch
			{
                DBG.e(string.Format("Could not set {0} volume to {1}%", extender.ApiIdentifier, volume.ToString()));
            }
        }

        public override void ExtenderPressVolumeUp(AudioVideoExtender extender)
        {
			DBG.i("ExtenderPressVolumeUp");
			try
			{
				// Press steps once, and the matching release sends VolumeStop for the same output.
				instance.StepVolumeUp(OutputApiIdentifierLookup[extender.ApiIdentifier]);
			}
			catch
			{
                DBG.e(string.Format("Could not increase {0} volume", extender.ApiIdentifier));
			}
        }

        public override void ExtenderReleaseVolumeUp(AudioVideoExtender extender)
        {
			DBG.i("ExtenderReleaseVolumeUp");
			try
			{
				instance.VolumeStop(OutputApiIdentifierLookup[extender.ApiIdentifier]);
			}
			catch
			{
                DBG.e(string.Format("Could not stop {0} volume", extender.ApiIdentifier));
			}
        }

        public override void ExtenderPressVolumeDown(AudioVideoExtender extender)
        {
			DBG.i("ExtenderPressVolumeDown");
			try
			{
				instance.StepVolumeDown(OutputApiIdentifierLookup[extender.ApiIdentifier]);
			}
			catch
			{
                DBG.e(string.Format("Could not decrease {0} volume", extender.ApiIdentifier));
			}
        }

        public override void ExtenderReleaseVolumeDown(AudioVideoExtender extender)
        {
			DBG.i("ExtenderReleaseVolumeDown");
			try
			{
				instance.VolumeStop(OutputApiIdentifierLookup[extender.ApiIdentifier]);
			}
			catch
			{
                DBG.e(string.Format("Could not stop {0} volume", extender.ApiIdentifier));
			}
        }

        public override void ExtenderMuteOff(AudioVideoExtender extender)
        {
			DBG.i("ExtenderMuteOff");

			DBG.i(string.Format("Extender {0} mute off", extender.ApiIdentifier));

            try
            {
                // The mute commands share one pattern: map the extender's identifier to its output
                // number, call the wrapper, and log instead of throwing when the identifier is
                // unknown.
                instance.MuteOff(OutputApiIdentifierLookup[extender.ApiIdentifier]);
            }
			catch
			{
                DBG.e(string.Format("Could not set {0} mute off", extender.ApiIdentifier));
			}
        }

        public override void ExtenderMuteOn(AudioVideoExtender extender)
        {
			DBG.i("ExtenderMuteOn");

			DBG.i(string.Format("Extender {0} mute on", extender.ApiIdentifier));

            try
            {
                instance.MuteOn(OutputApiIdentifierLookup[extender.ApiIdentifier]);
            }
			catch
			{
                DBG.e(string.Format("Could not set {0} mute on", extender.ApiIdentifier));
			}
        }

        public override void ExtenderMute(AudioVideoExtender extender)
        {
			DBG.i("ExtenderMuteToggle");

			DBG.i(string.Format("Extender {0} mute toggle", extender.ApiIdentifier));

            try
            {
                // The toggle is sent to the wrapper and does not read the extender's cached Muted
                // value.
                instance.MuteToggle(OutputApiIdentifierLookup[extender.ApiIdentifier]);
            }
			catch
			{
                DBG.e(string.Format("Could not set {0} mute toggle", extender.ApiIdentifier));
			}
        }

        public override void Dispose()
        {
            DBG.d("SwitcherProtocol Dispose");
            // Stops a pending connection report, then detaches the same five handlers that
            // Initialize attached before disposing the wrapper; if Initialize never ran, only the
            // base is disposed.
            if (_connectedTimer != null)
            {
                _connectedTimer.Stop();
            }
            if (instance != null)
            {
                instance.ConnectionStatusChanged -= _onConnectionStateFeedback;
                instance.PowerStatusChanged -= _onPowerFeedback;
                instance.AudioSwitchChanged -= _onOutputToInputFeedback;
                instance.VolumePercentageChanged -= _onVolumeFeedback;
                instance.MuteChanged -= _onMuteFeedback;
                instance.Dispose();
            }
			base.Dispose();
        }

    }
}
