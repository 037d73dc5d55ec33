/*
 * The mix extension for this model. Its data file, Extension_Ashly_FX_MixInputs_IP.json, gives
 * the manufacturer and model that the base reads before Extension(id, name) runs.
 */
using ExtensionSolution;

namespace Janus.Crestron.Ashly.FX_MixInputs
{
	public class Extension_Ashly_FX_MixInputs_IP : Extension
	{
		public Extension_Ashly_FX_MixInputs_IP (string id, string name)
			: base(id, name)
		{
		}
	}
}
