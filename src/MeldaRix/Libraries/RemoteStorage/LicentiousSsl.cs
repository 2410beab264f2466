using System.Net;
using System.Net.Security;

namespace MeldaRix.Libraries.RemoteStorage
{
	/// <summary>
	/// Replaces Mono's certificate policy with the standard check: a server certificate is
	/// accepted only when its chain leads to a trusted root and it names the host.
	/// </summary>
	public static class LicentiousSsl
	{
		public static void ImplementNewPolicy()
		{
			ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None;
		}
	}
}
