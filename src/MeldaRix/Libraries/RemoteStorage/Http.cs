using System;
using System.IO;
using System.Net;

namespace MeldaRix.Libraries.RemoteStorage
{
	public static class Http
	{
		/// <summary>
		/// bytesDone is cumulative; bytesTotal is the response length, or -1 when the server
		/// gives none.
		/// </summary>
		public delegate void StatusHandler(long bytesDone, long bytesTotal);

		/// <summary>
		/// Downloads url to path, trying up to four times. Returns the retries needed: 0 when the
		/// first try worked, 1-3 after retries, 4 when every try failed.
		/// </summary>
		public static uint GetToDisk(string url, string path, int timeoutMs, StatusHandler status)
		{
			uint retries = 0;
			for (; retries < 4; retries++)
			{
				try
				{
					Download(url, path, timeoutMs, status);
					return retries;
				}
				catch (WebException)
				{
				}
				catch (IOException)
				{
				}
			}
			return retries;
		}

		private static void Download(string url, string path, int timeoutMs, StatusHandler status)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Timeout = timeoutMs;
			request.Credentials = CredentialCache.DefaultCredentials;
			using (var response = request.GetResponse())
			using (var input = response.GetResponseStream())
			using (var output = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				byte[] buffer = new byte[65536];
				long done = 0;
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					output.Write(buffer, 0, read);
					done += read;
					if (status != null)
						status(done, response.ContentLength);
				}
			}
		}

		/// <summary>
		/// POSTs the bytes with the given content type and returns the response body.
		/// </summary>
		public static string Send(string url, string contentType, int timeoutMs, byte[] data)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = contentType;
			request.ContentLength = data.Length;
			request.Timeout = timeoutMs;
			request.Credentials = CredentialCache.DefaultCredentials;
			using (var stream = request.GetRequestStream())
				stream.Write(data, 0, data.Length);
			using (var response = request.GetResponse())
			using (var reader = new StreamReader(response.GetResponseStream()))
				return reader.ReadToEnd();
		}
	}
}
