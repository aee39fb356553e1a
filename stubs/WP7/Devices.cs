// Stands in for Microsoft.Devices (Environment.DeviceType): this program runs as a device, not the phone emulator.
namespace Microsoft.Devices
{
	public enum DeviceType
	{
		Device,
		Emulator
	}

	public static class Environment
	{
		public static DeviceType DeviceType
		{
			get { return DeviceType.Device; }
		}
	}
}
