/*
 * Shared constant strings: the XML namespace identifiers for the core and service schemas, and a
 * warning that steers callers away from singleton instances.
 */
namespace FendaVia.Em2s
{
	internal static class Em2sConstants
	{
		public const string Em2sXmlNamespace = "http://schemas.vendor.example/em2s/1.0.0";
		public const string Em2sServiceXmlNamespace = "http://schemas.vendor.example/em2s/services/1.0.0";
		public const string DeprecationSingletonWarning = "Do not use singleton instances. It is recommended to inject the instance through dependency injection. This singleton will be removed in the next versions of EM2S";
	}
}
