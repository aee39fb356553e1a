// Stands in for the Microsoft.Phone namespaces that files only import (Microsoft.Phone, .Info, .Net.NetworkInformation, .BackgroundTransfer): each holds an unused marker so the namespace exists.
namespace Microsoft.Phone
{
	internal static class PhoneNamespaceMarker
	{
	}
}

namespace Microsoft.Phone.Info
{
	internal static class InfoNamespaceMarker
	{
	}
}

namespace Microsoft.Phone.Net.NetworkInformation
{
	internal static class NetworkInformationNamespaceMarker
	{
	}
}

namespace Microsoft.Phone.BackgroundTransfer
{
	internal static class BackgroundTransferNamespaceMarker
	{
	}
}
