using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using MeldaRix.Services;
using Xunit;

namespace Mivoza.Tests
{
    /// <summary>
    /// Uploads through WasabiWrapper to the stand-in: every protocol, to plain and PrivateZone
    /// folders and to a request share, and the ways an upload fails.
    /// </summary>
    [Collection("stand-in")]
    public class UploadTests : IDisposable
    {
        private const int MiB = 1048576;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "mivoza-upload-" + Guid.NewGuid().ToString("n"));

        public UploadTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string MakeFile(int size)
        {
            var path = Path.Combine(dir, "up-" + Guid.NewGuid().ToString("n").Substring(0, 12) + ".bin");
            var data = new byte[size];
            // Seeding with the size makes the content repeatable: two files of the same size hold
            // the same bytes. Only their random names tell them apart.
            new Random(size).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        private static string Batch()
        {
            // A fresh 10-hex-digit batch value for each upload call.
            return Guid.NewGuid().ToString("n").Substring(0, 10);
        }

        /// <summary>The stored file has the local file's size and MD5.</summary>
        private static void AssertStored(WasabiWrapper ww, string idOrPath, string local)
        {
            var info = ww.GetItemInfo(idOrPath);
            Assert.True(ww.Success, ww.ErrorCode + " " + ww.ErrorMessage);
            // Compares the server's recorded size and MD5, not the stored bytes.
            // AssertDownloadEquals does the byte-for-byte check.
            Assert.Equal(new FileInfo(local).Length, info.SizeBytes);
            Assert.Equal(MD5.GetStringFromFile(local), info.Hash);
        }

        /// <summary>The stored file, downloaded through the library's download URL, equals the local one.</summary>
        private static void AssertDownloadEquals(WasabiWrapper ww, string id, string local)
        {
            var url = ww.GetDownloadUrlSingleFile3(id);
            Assert.StartsWith("https://", url);
            using (var client = new WebClient())
                Assert.Equal(File.ReadAllBytes(local), client.DownloadData(url));
        }

        #region Signed in

        /// <summary>
        /// Two sizes for each folder, neither a whole number of MiB: 3145733 and 8389608 bytes.
        /// </summary>
        [Theory]
        [InlineData("/Documents", 3 * MiB + 5)]
        [InlineData("/Documents", 8 * MiB + 1000)]
        [InlineData("/PrivateZone", 3 * MiB + 5)]
        [InlineData("/PrivateZone", 8 * MiB + 1000)]
        public void SendFileStoresTheFileInOnePostOrStreamed(string folder, int size)
        {
            var ww = StandIn.SignIn();
            var local = MakeFile(size);
            // The name holds spaces and an ampersand, so the stored name and the lookup by path
            // must both keep them intact.
            var name = "Q3 & Q4 " + Path.GetFileName(local);

            var id = ww.SendFile(local, name, folder, Batch(), ww.GetUploadEncParams(folder), false, true, false, "mivoza", null);

            Assert.True(ww.Success, ww.ErrorCode + " " + ww.ErrorMessage);
            // The id returned on success starts with "fi" and matches the id found by path.
            Assert.StartsWith("fi", id);
            AssertStored(ww, folder + "/" + name, local);
            Assert.Equal(id, ww.GetItemInfo(folder + "/" + name).ID);
        }

        [Theory]
        [InlineData("/Documents")]
        [InlineData("/PrivateZone")]
        public void SendFileJavaStoresTheFileInResumableChunks(string folder)
        {
            var ww = StandIn.SignIn();
            var local = MakeFile(7 * MiB + 3);
            var name = Path.GetFileName(local);

            var id = ww.SendFileJava(local, name, folder, Batch(), ww.GetUploadEncParams(folder), false, true, false, "mivoza", null);

            Assert.True(ww.Success, ww.ErrorCode + " " + ww.ErrorMessage);
            AssertStored(ww, id, local);
        }

        [Theory]
        [InlineData("/Documents")]
        [InlineData("/PrivateZone")]
        public void SendFileThreadedStoresTheFileFromSeveralThreads(string folder)
        {
            var ww = StandIn.SignIn();
            var local = MakeFile(5 * MiB + 123);
            var name = Path.GetFileName(local);

            var id = ww.SendFileThreaded(local, name, folder, Batch(), ww.GetUploadEncParams(folder), false, true, false, "mivoza", null, 4, MiB, 10, true);

            Assert.True(ww.Success, ww.ErrorCode + " " + ww.ErrorMessage);
            // The id must match the one found by path. The bytes are then checked by downloading
            // them, not only by the recorded hash.
            Assert.Equal(ww.GetItemInfo(folder + "/" + name).ID, id);
            AssertDownloadEquals(ww, id, local);
        }

        [Fact]
        public void InterruptedThreadedUploadFailsThenResumesAfterTheHeldParts()
        {
            // The file is 4 × 262144 + 77 = 1048653 bytes: four full parts and a 77-byte last
            // part.
            const int part = 256 * 1024;
            var ww = StandIn.SignIn();
            var local = MakeFile(4 * part + 77);
            var name = Path.GetFileName(local);
            var encParams = ww.GetUploadEncParams("/Documents");

            // The session ends after the first part, so the server refuses the next one.
            var loggedOut = false;
            // The flag makes the first progress callback log out once; later callbacks do nothing.
            // encParams is kept and reused for the second attempt.
            var failed = ww.SendFileThreaded(local, name, "/Documents", Batch(), encParams, false, true, false, "mivoza",
                (done, total) => { if (!loggedOut) { loggedOut = true; ww.Logout(); } }, 1, part, 0, true);
            Assert.StartsWith("ERROR", failed);
            Assert.Equal("uploadfailure", ww.ErrorCode);

            var again = StandIn.SignIn();
            long firstReport = -1;
            // A new signed-in wrapper sends the same file with the same encParams, but a new batch
            // value.
            var id = again.SendFileThreaded(local, name, "/Documents", Batch(), encParams, false, true, false, "mivoza",
                (done, total) => { if (firstReport < 0) firstReport = done; }, 1, part, 0, true);

            Assert.True(again.Success, again.ErrorCode + " " + again.ErrorMessage);
            // The first progress report is already one part, 262144 bytes, so the upload went on
            // after the part stored before the logout instead of starting from zero.
            Assert.Equal(part, firstReport);
            AssertDownloadEquals(again, id, local);
        }

        #endregion

        #region Anonymous, to a request share

        [Theory]
        [InlineData(2 * MiB)]
        [InlineData(9 * MiB + 17)]
        public void SendFileAnonStoresTheFileInTheRequestSharesFolder(int size)
        {
            var ww = StandIn.SignIn();
            // A request share on /Documents's id that expires seven days from now.
            var shareID = ww.CreateNewShareID("request", "Send us files", false, false, ww.GetItemInfo("/Documents").ID, DateTime.Now.AddDays(7), 0, false);
            Assert.True(ww.Success, ww.ErrorCode + " " + ww.ErrorMessage);
            // Never signed in; ConfigureWasabi gives it the same service names that SignIn uses.
            var anon = new WasabiWrapper();
            anon.ConfigureWasabi("acme", "vendor.example");
            var encParams = anon.GetUploadEncParamsAnon(shareID, out _);
            Assert.True(anon.Success, anon.ErrorCode + " " + anon.ErrorMessage);
            var local = MakeFile(size);
            var name = Path.GetFileName(local);

            anon.SendFileAnon(local, name, shareID, Batch(), encParams, false, true, false, "mivoza", "https://" + StandIn.Host + "/", null);

            Assert.True(anon.Success, anon.ErrorCode + " " + anon.ErrorMessage);
            // Checked through the signed-in wrapper under /Documents, the folder the share was
            // made on.
            AssertStored(ww, "/Documents/" + name, local);
        }

        #endregion

        #region Failures

        [Fact]
        public void MissingLocalFileIsNotFound()
        {
            var ww = StandIn.SignIn();
            var encParams = ww.GetUploadEncParams("/Documents");
            var missing = Path.Combine(dir, "missing.bin");

            // Each of the four methods returns exactly "ERROR" for a local file that does not
            // exist. ErrorCode is read after each call because the next call overwrites it.
            Assert.Equal("ERROR", ww.SendFile(missing, "missing.bin", "/Documents", Batch(), encParams, false, true, false, "mivoza", null));
            Assert.Equal("NOTFOUND", ww.ErrorCode);
            Assert.Equal("ERROR", ww.SendFileJava(missing, "missing.bin", "/Documents", Batch(), encParams, false, true, false, "mivoza", null));
            Assert.Equal("NOTFOUND", ww.ErrorCode);
            Assert.Equal("ERROR", ww.SendFileThreaded(missing, "missing.bin", "/Documents", Batch(), encParams, false, true, false, "mivoza", null));
            Assert.Equal("NOTFOUND", ww.ErrorCode);
            Assert.Equal("ERROR", ww.SendFileAnon(missing, "missing.bin", "/Documents", Batch(), encParams, false, true, false, "mivoza", "https://" + StandIn.Host + "/", null));
            Assert.Equal("NOTFOUND", ww.ErrorCode);
        }

        [Fact]
        public void UnreachableServiceStopsAnAnonymousUpload()
        {
            var anon = new WasabiWrapper();
            anon.ConfigureWasabi("nosuch", "vendor.example");

            // The service "nosuch" does not answer at the given URL. The upload returns ERROR with
            // the NON-WASABI code, and no share id or encParams is looked up first.
            Assert.Equal("ERROR", anon.SendFileAnon(MakeFile(1000), "a.bin", "r0123456789abcdef", Batch(), "", false, true, false, "mivoza", "https://nosuch.vendor.example/", null));
            Assert.Equal("NON-WASABI", anon.ErrorCode);
        }

        [Fact]
        public void FileChangedAfterItsHashIsUploadFailure()
        {
            var ww = StandIn.SignIn();
            var local = MakeFile(4 * MiB);
            var name = Path.GetFileName(local);

            // Another program rewrites the file's start once the whole-file hash has been taken.
            var reply = ww.SendFileJava(local, name, "/Documents", Batch(), ww.GetUploadEncParams("/Documents"), false, true, false, "mivoza",
                (done, total) =>
                {
                    // Only the callback with done == 0 acts. dd writes 64 zero bytes over the
                    // file's start; conv=notrunc keeps the length, so only the content differs
                    // from what was hashed.
                    if (done == 0)
                        using (var dd = Process.Start(new ProcessStartInfo("dd", "if=/dev/zero of=\"" + local + "\" bs=64 count=1 conv=notrunc") { UseShellExecute = false, RedirectStandardError = true }))
                            dd.WaitForExit();
                });

            Assert.StartsWith("ERROR", reply);
            Assert.Equal("uploadfailure", ww.ErrorCode);
            // The failed upload left nothing under that name.
            ww.GetItemInfo("/Documents/" + name);
            Assert.Equal("NOTFOUND", ww.ErrorCode);
        }

        [Fact]
        public void ExistingNameIsUploadFailureUnlessOverwrite()
        {
            var ww = StandIn.SignIn();
            var encParams = ww.GetUploadEncParams("/Documents");
            var first = MakeFile(1000);
            var second = MakeFile(2000);
            var name = Path.GetFileName(first);
            // The first upload, made without overwrite, must succeed.
            ww.SendFile(first, name, "/Documents", Batch(), encParams, false, true, false, "mivoza", null);
            Assert.True(ww.Success, ww.ErrorCode + " " + ww.ErrorMessage);

            // The same name again without overwrite is refused with uploadfailure, and the stored
            // file is still the first one.
            Assert.StartsWith("ERROR", ww.SendFile(second, name, "/Documents", Batch(), encParams, false, true, false, "mivoza", null));
            Assert.Equal("uploadfailure", ww.ErrorCode);
            AssertStored(ww, "/Documents/" + name, first);

            // The same call with the third boolean set to true replaces the stored file with the
            // second one.
            ww.SendFile(second, name, "/Documents", Batch(), encParams, false, true, true, "mivoza", null);
            Assert.True(ww.Success, ww.ErrorCode + " " + ww.ErrorMessage);
            AssertStored(ww, "/Documents/" + name, second);
        }

        #endregion
    }
}
