/*
 * Supplies the platform base class with its extension factory. When the base asks for a mix
 * extension, it gets a new Extension_Ashly_FX_MixInputs_IP built from the id and name it passed.
 */
using Crestron.SimplSharp; ///< For Cresnet communication type
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Attributes.RadMethod;
using Crestron.RAD.Common.Exceptions;
using Crestron.RAD.ProgramLibrary.PlatformManager.Driver;
using Crestron.RAD.ProgramLibrary.PlatformManager;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.RAD.DeviceTypes.PlatformDriver;
using Crestron.RAD.DeviceTypes.Matrix;
using Janus.Crestron.Blaze.PowerZone;

namespace Janus.Crestron.Ashly.FX_MixInputs
{
	public class Platform_Ashly_FX_MixInputs_IP : PlatformSolution.Platform, ITcp, ISerial
	{
		public Platform_Ashly_FX_MixInputs_IP ()
			: base()
		{
			
		}

		/// <summary>
		/// The id and name go through unchanged. The base class decides when this runs and what it
		/// does with the returned IMixInputsExtension.
		/// </summary>
		protected override IMixInputsExtension createExtension(string id, string name) {
			return new Extension_Ashly_FX_MixInputs_IP(id, name);
		}
	}
}
