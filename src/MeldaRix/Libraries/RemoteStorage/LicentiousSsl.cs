using System.Net;

namespace MeldaRix.Libraries.RemoteStorage
{
	/// <summary>
	/// Replaces Mono's certificate checks with a liberal policy that accepts every server
	/// certificate.
	/// </summary>
	public static class LicentiousSsl
	{
		public static void ImplementNewPolicy()
		{
			ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
		}
	}
}
