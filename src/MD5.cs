using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MeldaRix.Services
{
    /// <summary>
    /// Static helpers over MD5Managed; the private constructor prevents instances. Hex output is
    /// lowercase, two digits per byte.
    /// </summary>
    public class MD5
    {
        #region Integer to hex conversions

        private MD5()
        {
        }

        /// <summary>
        ///     Converts an array of bytes to a hexadecimal string.
        /// </summary>
        /// <param name="data">Byte array to convert.</param>
        /// <returns>Returns a string with the hexadecimal value.</returns>
        public static string BytesToHex(byte[] data)
        {
            // Example: { 0x0A, 0xFF } gives "0aff".
            var sb = new StringBuilder();
            foreach (var b in data)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        ///     Convertes a hexadecimal string to an array of byte values.
        /// </summary>
        /// <param name="hexString">Hexadecimal string to convert.</param>
        /// <returns>Returns an array of bytes with the binary values of a string.</returns>
        public static byte[] HexToBytes(string hexString)
        {
            // A trailing odd character is ignored: "abc" gives one byte, 0xAB. Non-hex characters
            // make byte.Parse throw.
            var byteCount = hexString.Length/2;
            var bytes = new byte[byteCount];
            for (var i = 0; i < byteCount; ++i)
            {
                bytes[i] =
                    byte.Parse(hexString.Substring(i*2, 2), NumberStyles.HexNumber);
            }
            return bytes;
        }

        #endregion

        #region String Methods

        /// <summary>
        ///     Calculates an MD5 hash from an array of bytes.
        /// </summary>
        public static byte[] GetBytes(byte[] data)
        {
            return new MD5Managed().ComputeHash(data);
        }

        /// <summary>
        ///     Calculates an MD5 hash as array of bytes.
        /// </summary>
        /// <param name="data">A string value to hash.</param>
        /// <returns>An array of bytes from the hash.</returns>
        public static byte[] GetBytes(string data)
        {
            return GetBytes(Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        ///     Calculates an MD5 hash from an array of bytes.
        /// </summary>
        /// <param name="data">The array of bytes to calculate a hash for.</param>
        /// <returns>The hash as a string.</returns>
        public static string GetString(byte[] data)
        {
            return BytesToHex(GetBytes(data));
        }

        #endregion

        #region SHA1 test methods

        /// <summary>
        ///     Calculates a SHA-1 hash of the UTF-8 bytes of a string.
        /// </summary>
        /// <param name="data">A string value to hash.</param>
        /// <returns>The hash as a hexadecimal string.</returns>
        public static string GetSha1String(string data)
        {
            using (var sha1 = SHA1.Create())
            {
                return BytesToHex(sha1.ComputeHash(Encoding.UTF8.GetBytes(data)));
            }
        }

        #endregion

        #region File methods

        /// <summary>
        ///     Gets an MD5 hash from a file.
        /// </summary>
        public static byte[] GetBytesFromFile(string filename)
        {
            // Reads in fixed 8 KB blocks, so memory use does not grow with file size.
            // FileShare.Read lets other readers open the file meanwhile.
            var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            const int bufferSize = 1024*8; // 8KB
            var buffer = new byte[bufferSize];
            int readLength;
            var md5 = new MD5Managed();
            md5.Initialize();
            try
            {
                do
                {
                    readLength = fileStream.Read(buffer, 0, bufferSize);
                    if (readLength > 0) md5.HashCore(buffer, 0, readLength);
                } while (readLength > 0);
            }
            finally
            {
                fileStream.Close();
            }

            return md5.HashFinal();
        }

        /// <summary>
        ///     Gets an MD5 hash from a file.
        /// </summary>
        public static string GetStringFromFile(string filename)
        {
            return BytesToHex(GetBytesFromFile(filename));
        }
        #endregion
    }
}
