using System.Security.Cryptography;
using System.Text;

namespace MeldaRix.Libraries.RemoteStorage
{
	public static class ParameterHash
	{
		/// <summary>
		/// The application auth string: the lowercase hex HMAC-SHA256 of the values joined by
		/// newlines, keyed with key.
		/// </summary>
		public static string Generate(string key, string[] values)
		{
			using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
				return Services.MD5.BytesToHex(hmac.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", values))));
		}
	}
}
