/*
 * Fixes the zone and input counts for one model of zone amplifier on top of the generic Switcher. The base
 * constructor runs first, then these counts are set, so they are in place before
 * Switcher.Initialize copies them into the protocol.
 */
using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes
using Crestron.SimplSharpPro;                       				// For Basic SIMPL#Pro classes
using Crestron.SimplSharpPro.CrestronThread;        				// For Threading
using Crestron.SimplSharpPro.Diagnostics;		    				// For System Monitor Access
using Crestron.SimplSharpPro.DeviceSupport;         				// For Generic Device Support
using Crestron.Toolbox;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Extensions;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;
using Debug = Janus.Debug.Debug;
using SwitcherSolution;

namespace Janus.Crestron.Ashly.FX_8_Zone.IP
{
    public class AVSwitch_Ashly_FX_8_Zone_IP : Switcher, ITcp, ISerial
    {

		public AVSwitch_Ashly_FX_8_Zone_IP() : base()
		{

			ZoneOuputsNumber = 8;
			DanteInputsNumber = 0;
			AnalogInputsNumber = 8;
			SpDifInputsNumber = 1;
			MixerInputsNumber = 8;

        }
    }

}
