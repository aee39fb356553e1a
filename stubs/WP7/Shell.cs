// Stands in for Microsoft.Phone.Shell (PhoneApplicationService): the program always starts fresh (StartupMode.Launch); no tombstoning events come from a phone here.
using System;

namespace Microsoft.Phone.Shell
{
	public enum StartupMode
	{
		Launch,
		Activate
	}

	public class DeactivatedEventArgs : EventArgs
	{
	}

	public class ClosingEventArgs : EventArgs
	{
	}

	public class PhoneApplicationService
	{
		static readonly PhoneApplicationService current = new PhoneApplicationService();

		public static PhoneApplicationService Current
		{
			get { return current; }
		}

		public StartupMode StartupMode
		{
			get { return StartupMode.Launch; }
		}

		public event EventHandler<DeactivatedEventArgs> Deactivated;

		public event EventHandler<ClosingEventArgs> Closing;
	}
}
