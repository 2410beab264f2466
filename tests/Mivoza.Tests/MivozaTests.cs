/*
 * End-to-end tests of the mivoza command line. Each test builds files under a fresh local temp
 * folder and works in a fresh remote folder under root. It runs the program through CliTests.Run,
 * then checks both sides. Remote state is read through a signed-in WasabiWrapper as a map from
 * path within the folder to MD5, and compared with Md5 of the expected text. The collection
 * attribute gives the class the StandIn fixture, so the server answers before any test runs.
 * Dispose removes only the local folder; the remote folder stays on the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MeldaRix.Services;
using Xunit;

namespace Mivoza.Tests
{
    /// <summary>
    /// Each mivoza command run as a process against the stand-in, checking the files on both sides.
    /// </summary>
    [Collection("stand-in")]
    public class MivozaTests : IDisposable
    {
        private readonly WasabiWrapper ww = StandIn.SignIn();
        /// <summary>
        /// An 8-hex-digit suffix keeps each test's remote folder apart from those of other tests
        /// and earlier runs. Tests reach it both by path ("/" + folderName) and by folderID.
        /// </summary>
        private readonly string folderName = "cli-" + Guid.NewGuid().ToString("n").Substring(0, 8);
        private readonly string folderID;
        private readonly string local = Path.Combine(Path.GetTempPath(), "mivoza-" + Guid.NewGuid().ToString("n"));

        public MivozaTests()
        {
            // Returns the new folder's id. Tests pass it to -sf to address the folder by id, and
            // to Remote and Put.
            folderID = ww.CreateFolderIfNecessary("root", folderName);
            Directory.CreateDirectory(local);
        }

        public void Dispose()
        {
            Directory.Delete(local, true);
        }

        private static (int Code, string Output) Mivoza(params string[] args)
        {
            // The test's own arguments come first, then alice's credentials and the service. The
            // anonymous and bad-password tests call CliTests.Run directly so they can pass other
            // credentials or none.
            return CliTests.Run(args.Concat(new[] { "-u", "alice@acme.example", "-pw", "alice-pw", "-s", "acme" }).ToArray());
        }

        private string Write(string relativePath, string text)
        {
            var path = Path.Combine(local, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private void Put(string parentID, string name, string text)
        {
            // Seeds remote files through the library rather than the CLI. The third boolean is the
            // one ExistingNameIsUploadFailureUnlessOverwrite sets to replace a stored file, so Put
            // overwrites any file already stored under that name.
            var path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            ww.SendFile(path, name, parentID, "b", ww.GetUploadEncParams(parentID), false, true, true, "mivoza", null);
            Assert.True(ww.Success, ww.ErrorMessage);
            File.Delete(path);
        }

        /// <summary>The files under the folder, by path from it, with their MD5.</summary>
        private Dictionary<string, string> Remote(string idOrPath)
        {
            var entries = ww.GetDirectoryEx(idOrPath, true, false);
            Assert.True(ww.Success, ww.ErrorMessage);
            // A key is RelPath + FileName: "/a.txt" for a file in the folder itself and
            // "/Sub/b.txt" one level down. Folders are dropped, so a folder holding only empty
            // subfolders gives an empty map. A duplicate key would make ToDictionary throw.
            return entries.Where(e => e.Type == "file").ToDictionary(e => e.RelPath + e.FileName, e => e.Hash);
        }

        private static string Md5(string text)
        {
            return MD5.GetString(System.Text.Encoding.UTF8.GetBytes(text));
        }

        private void AssertRan((int Code, string Output) run)
        {
            // A run counts only if the exit code is 0 and the output holds ==DONE==. The output is
            // the failure message.
            Assert.True(run.Code == 0, run.Output);
            Assert.Contains("==DONE==", run.Output);
        }

        [Fact]
        public void UploadOneFileByPathThenByIdWithOverwriteAndMove()
        {
            var file = Write("a.txt", "first");
            AssertRan(Mivoza("-l", file, "-sf", "/" + folderName, "-up"));
            Assert.Equal(Md5("first"), Remote(folderID)["/a.txt"]);

            File.WriteAllText(file, "second");
            // The second run addresses the folder by id rather than by path. -o lets it replace
            // "/a.txt", and -move deletes the local file once it is sent.
            AssertRan(Mivoza("-l", file, "-sf", folderID, "-up", "-o", "-move"));
            Assert.Equal(Md5("second"), Remote(folderID)["/a.txt"]);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void UploadFolderFilesWithCreateRootAndPattern()
        {
            Write("docs/x.txt", "x");
            Write("docs/y.log", "y");
            // With -createroot the folder itself is created remotely, giving /docs/x.txt and
            // /docs/y.log. The second run's *.txt pattern sends only x.txt, into the target folder
            // itself.
            AssertRan(Mivoza("-l", Path.Combine(local, "docs"), "-sf", "/" + folderName, "-up", "-createroot"));
            AssertRan(Mivoza("-l", Path.Combine(local, "docs", "*.txt"), "-sf", "/" + folderName, "-up"));

            var remote = Remote(folderID);
            // Ordinal order puts "/docs/..." before "/x.txt", because 'd' sorts before 'x'.
            Assert.Equal(new[] { "/docs/x.txt", "/docs/y.log", "/x.txt" }, remote.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(Md5("y"), remote["/docs/y.log"]);
        }

        [Fact]
        public void UploadTreeDeepAndMove()
        {
            Write("tree/top.txt", "top");
            Write("tree/sub/deep/leaf.txt", "leaf");
            AssertRan(Mivoza("-l", Path.Combine(local, "tree"), "-sf", "/" + folderName, "-up", "-deep", "-move"));

            var remote = Remote(folderID);
            Assert.Equal(Md5("top"), remote["/top.txt"]);
            Assert.Equal(Md5("leaf"), remote["/sub/deep/leaf.txt"]);
            // -move with -deep removes the whole local tree, the emptied folders included, and not
            // just the files.
            Assert.False(Directory.Exists(Path.Combine(local, "tree")));
        }

        [Fact]
        public void AnonymousUploadToRequestShare()
        {
            var shareID = ww.CreateNewShareID("request", "Send us files", false, false, folderID, DateTime.Now.AddDays(7), 0, false);
            Assert.True(ww.Success, ww.ErrorMessage);
            var file = Write("anon.txt", "from outside");

            // No -u or -pw: a request share id as -sf makes an anonymous upload. That run prints
            // "Upload successful" instead of the ==DONE== marker, so AssertRan is not used.
            var run = CliTests.Run("-l", file, "-sf", shareID, "-up", "-s", "acme");
            Assert.True(run.Code == 0, run.Output);
            Assert.Contains("Upload successful", run.Output);
            Assert.Equal(Md5("from outside"), Remote(folderID)["/anon.txt"]);
        }

        [Fact]
        public void DownloadOneFileAndMove()
        {
            Put(folderID, "report.txt", "numbers");
            AssertRan(Mivoza("-l", local, "-sf", "/" + folderName + "/report.txt", "-download", "-move"));

            Assert.Equal("numbers", File.ReadAllText(Path.Combine(local, "report.txt")));
            // After -move the remote folder has no files left.
            Assert.Empty(Remote(folderID));
        }

        [Fact]
        public void DownloadFolderDeepWithCreateRootAndMove()
        {
            Put(folderID, "a.txt", "a");
            Put(ww.CreateFolderIfNecessary(folderID, "Sub"), "b.txt", "b");
            AssertRan(Mivoza("-l", local, "-sf", "/" + folderName, "-download", "-deep", "-createroot", "-move"));

            Assert.Equal("a", File.ReadAllText(Path.Combine(local, folderName, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(local, folderName, "Sub", "b.txt")));
            // After a deep -createroot -move, the remote folder itself is gone, so looking it up
            // sets ErrorCode to NOTFOUND.
            ww.GetItemInfo(folderID);
            Assert.Equal("NOTFOUND", ww.ErrorCode);
        }

        [Fact]
        public void DownloadFolderWithMoveKeepsTheFilesItSkipped()
        {
            Put(folderID, "a.txt", "remote a");
            Put(folderID, "b.txt", "b");
            Write("a.txt", "local a");
            // a.txt already exists locally, so the download leaves it as it is. -move then deletes
            // only the file it fetched, b.txt, and a.txt stays remote.
            AssertRan(Mivoza("-l", local, "-sf", "/" + folderName, "-download", "-deep", "-move"));

            Assert.Equal("local a", File.ReadAllText(Path.Combine(local, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(local, "b.txt")));
            Assert.Equal(new[] { "/a.txt" }, Remote(folderID).Keys);
        }

        [Fact]
        public void StrictSyncDownMirrorsTheRemoteFolder()
        {
            Put(folderID, "a.txt", "new a");
            Put(ww.CreateFolderIfNecessary(folderID, "Sub"), "b.txt", "b");
            Write("a.txt", "old a");
            Write("extra.txt", "local only");
            // A strict sync down replaces the changed a.txt, adds Sub/b.txt and deletes extra.txt,
            // which exists only locally.
            AssertRan(Mivoza("-l", local, "-sf", "/" + folderName, "-sync", "-download", "-deep", "-strict"));

            Assert.Equal("new a", File.ReadAllText(Path.Combine(local, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(local, "Sub", "b.txt")));
            Assert.False(File.Exists(Path.Combine(local, "extra.txt")));
        }

        [Fact]
        public void StrictSyncUpMirrorsTheLocalFolder()
        {
            Put(folderID, "a.txt", "old a");
            Put(folderID, "gone.txt", "remote only");
            Write("a.txt", "new a");
            Write("Sub/c.txt", "c");
            // A strict sync up replaces a.txt, adds Sub/c.txt and deletes gone.txt, which exists
            // only remotely.
            AssertRan(Mivoza("-l", local, "-sf", "/" + folderName, "-sync", "-up", "-deep", "-strict"));

            var remote = Remote(folderID);
            Assert.Equal(new[] { "/Sub/c.txt", "/a.txt" }, remote.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(Md5("new a"), remote["/a.txt"]);
        }

        [Fact]
        public void BadPasswordReportsTheAuthCode()
        {
            // Wrong password: the first connection fails, the exit code is not 0, and the output
            // names the AUTH code.
            var run = CliTests.Run("-l", local, "-sf", "/" + folderName, "-download", "-u", "alice@acme.example", "-pw", "wrong", "-s", "acme");
            Assert.NotEqual(0, run.Code);
            Assert.Contains("Initial MeldaRix connection failed", run.Output);
            Assert.Contains("CODE AUTH", run.Output);
        }
    }
}
