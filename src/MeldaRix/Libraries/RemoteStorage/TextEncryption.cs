using System;
using System.Security.Cryptography;
using System.Text;

namespace MeldaRix.Libraries.RemoteStorage
{
	public static class TextEncryption
	{
		private const string Passphrase = "MeldaRix.Libraries.RemoteStorage.TextEncryption";

		/// <summary>
		/// AES-256-CBC with a key derived from the passphrase; the result is the random IV
		/// followed by the cipher text, in Base64.
		/// </summary>
		public static string Encrypt(string text)
		{
			using (var aes = Aes.Create())
			{
				aes.Key = new Rfc2898DeriveBytes(Passphrase, Encoding.UTF8.GetBytes(Passphrase), 1000).GetBytes(32);
				aes.GenerateIV();
				byte[] plain = Encoding.UTF8.GetBytes(text);
				byte[] cipher;
				using (var encryptor = aes.CreateEncryptor())
					cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
				byte[] result = new byte[aes.IV.Length + cipher.Length];
				Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
				Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
				return Convert.ToBase64String(result);
			}
		}
	}
}
