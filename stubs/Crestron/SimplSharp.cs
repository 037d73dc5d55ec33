/*
 * Stand-in for the Crestron SDK (the host), which no registry serves: only the members this
 * project calls. IP address and string types of Crestron.SimplSharp, the string extension, and one
 * placeholder type in each namespace that the project imports but takes nothing from.
 */
namespace Crestron.SimplSharp
{
	public class IPAddress
	{
		private readonly System.Net.IPAddress _address;

		private IPAddress(System.Net.IPAddress address)
		{
			_address = address;
		}

		public static IPAddress Parse(string text)
		{
			return new IPAddress(System.Net.IPAddress.Parse(text));
		}

		public override string ToString()
		{
			return _address.ToString();
		}
	}

	public class SimplSharpString
	{
		private readonly string _value;

		public SimplSharpString(string value)
		{
			_value = value;
		}

		public static implicit operator SimplSharpString(string value)
		{
			return new SimplSharpString(value);
		}

		public override string ToString()
		{
			return _value ?? string.Empty;
		}
	}
}

namespace Crestron.RAD.Common.ExtensionMethods
{
	public static class StringExtensions
	{
		public static bool HasValue(this string value)
		{
			return !string.IsNullOrEmpty(value);
		}
	}
}

namespace Crestron.SimplSharp.CrestronSockets { public static class NamespacePlaceholder { } }
namespace Crestron.SimplSharp.CrestronIO { public static class NamespacePlaceholder { } }
namespace Crestron.SimplSharpPro.CrestronThread { public static class NamespacePlaceholder { } }
namespace Crestron.SimplSharpPro.Diagnostics { public static class NamespacePlaceholder { } }
namespace Crestron.SimplSharpPro.DeviceSupport { public static class NamespacePlaceholder { } }
namespace Crestron.Toolbox { public static class NamespacePlaceholder { } }
namespace Crestron.RAD.Common.Attributes.Programming { public static class NamespacePlaceholder { } }
namespace Crestron.RAD.Common.Attributes.RadMethod { public static class NamespacePlaceholder { } }
namespace Crestron.RAD.Common.Attributes.ProAV { public static class NamespacePlaceholder { } }
namespace Crestron.RAD.Common.Exceptions { public static class NamespacePlaceholder { } }
namespace Crestron.RAD.Common.Enums { public static class NamespacePlaceholder { } }
namespace Crestron.RAD.Common.Logging { public static class NamespacePlaceholder { } }
namespace Crestron.RAD.Common.Extensions { public static class NamespacePlaceholder { } }
namespace Crestron.RAD.ProgramLibrary.PlatformManager.Driver { public static class NamespacePlaceholder { } }
namespace Crestron.RAD.DeviceTypes.Matrix { public static class NamespacePlaceholder { } }
namespace Crestron.RAD.DeviceTypes.PlatformDriver { public static class NamespacePlaceholder { } }
