/*
 * What a platform needs of a mix extension: wire it to the core driver and a mix, start it, hand
 * it to the host, pass on the connection state, and dispose it.
 */
using System;

namespace Janus.Crestron.Blaze.PowerZone
{
	public interface IMixInputsExtension : IDisposable
	{
		BlazeWrapper CoreDriver { get; set; }
		ushort MixId { get; set; }
		bool Added { get; set; }
		object PairedDeviceInformation { get; }
		void Initialize();
		void SetConnectionStatus(bool status);
	}
}
