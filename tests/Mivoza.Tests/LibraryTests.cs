using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MeldaRix.Libraries.RemoteStorage;
using MeldaRix.Services;
using MeldaRix.Services.WasabiWS;
using Xunit;

namespace Mivoza.Tests
{
    /// <summary>WasabiWrapper's jobs against the stand-in, each checked in the stand-in's state, and the errors they rest on.</summary>
    [Collection("stand-in")]
    public class LibraryTests
    {
        /// <summary>
        /// AliceID and the account ID "ac10001" are asserted as the values the server returns for
        /// Alice's sign-in.
        /// </summary>
        private const string Code = "mivoza.1025", Alice = "alice@acme.example", AliceID = "us0000000000000001", Bob = "bob@client.example";
        private const string Welcome = "/Documents/welcome.txt", WelcomeText = "Welcome to Acme Files.\n";
        /// <summary>
        /// Built once from Alice's email and password and passed as the parameter hash on every
        /// call that takes one, including calls made for Bob and Carol.
        /// </summary>
        private static readonly string Auth = ParameterHash.Generate("YOUR_PARAMETER_HASH_KEY", new[] { Alice, "alice-pw" });

        /// <summary>
        /// Puts the error code and message into the failure text, so a failed assertion shows why
        /// the call failed.
        /// </summary>
        private static void Ok(WasabiWrapper ww) => Assert.True(ww.Success, ww.ErrorCode + " " + ww.ErrorMessage);

        /// <summary>
        /// Appends the first 12 hex digits of a new GUID, so "lib-" becomes a 16-character name
        /// that is new on every call.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("n").Substring(0, 12);

        /// <summary>
        /// Reads the whole log on every call, and the log keeps entries from earlier runs, so
        /// callers only check that a line is contained in it.
        /// </summary>
        private static string Reports() => File.ReadAllText(Path.Combine(Path.GetTempPath(), "meldarix-stand-in-reports.log"));

        /// <summary>
        /// The test-side hash of the UTF-8 bytes, compared against the Hash fields that the
        /// listings return.
        /// </summary>
        private static string Md5(string text) => MD5.GetString(Encoding.UTF8.GetBytes(text));

        /// <summary>A new folder under the root holding top.txt and Sub/deep.txt; answers its path.</summary>
        private static string Tree(WasabiWrapper ww)
        {
            var folder = "/" + Unique("lib-");
            // The inner call creates the folder under "root" and returns its ID, which the outer
            // call uses as the parent of Sub. Substring(1) drops the leading slash.
            ww.CreateFolderIfNecessary(ww.CreateFolderIfNecessary("root", folder.Substring(1)), "Sub");
            Upload(ww, folder, "top.txt", "top text");
            Upload(ww, folder + "/Sub", "deep.txt", "deep text");
            return folder;
        }

        private static string Upload(WasabiWrapper ww, string folder, string name, string text)
        {
            var local = Path.Combine(Path.GetTempPath(), Unique("lib-up-"));
            File.WriteAllText(local, text);
            // Sends the temporary file under the given name, using encparams fetched for the
            // target folder. The local file is deleted before Ok runs, so it is removed even when
            // the upload failed.
            var id = ww.SendFile(local, name, folder, Unique(""), ww.GetUploadEncParams(folder), false, true, false, "mivoza", null);
            File.Delete(local);
            Ok(ww);
            return id;
        }

        [Fact]
        public void SignInFillsLoginInformationAndSessionsSignInAgainOrClone()
        {
            var ww = StandIn.SignIn();
            var first = ww.LI.AuthenticationID;
            Assert.StartsWith("au", first);
            Assert.Equal(new[] { "Alice", "Archer", Alice, "https://" + StandIn.Host + "/" },
                new[] { ww.LI.UserNameFirst, ww.LI.UserNameLast, ww.LI.UserEmailAddress, ww.LI.StorageCenterUrl });
            Assert.Contains("SystemName=Acme Files", ww.LI.PlanFeatures);
            var li = ww.Authenticate2(Code, Auth, Alice, "alice-pw", "", out var userID, out var accountID);
            Assert.Equal(new[] { AliceID, "ac10001" }, new[] { userID, accountID });
            Assert.NotEqual(first, li.AuthenticationID);
            // Signing in again with an existing authentication ID yields a new ID for the same
            // user.
            Assert.NotEqual(li.AuthenticationID, ww.AuthenticateAuthID(Code, Auth, li.AuthenticationID, "", out userID, out _).AuthenticationID);
            Assert.Equal(AliceID, userID);
            // TotalBytesReceived is static and only grows, so comparing it before and after one
            // call shows that the call's reply was counted.
            var received = WrappedWasabiWS.TotalBytesReceived;
            Assert.Equal("Documents", ww.GetItemInfo("/Documents").Name);
            Assert.True(WrappedWasabiWS.TotalBytesReceived > received);
            // A clone signs in separately and gets its own authentication ID, but it keeps the
            // same storage center.
            using (var clone = ww.Clone())
            {
                Assert.NotEqual(ww.LI.AuthenticationID, clone.LI.AuthenticationID);
                Assert.Equal(ww.LI.StorageCenterUrl, clone.LI.StorageCenterUrl);
                Assert.Equal("Documents", clone.GetItemInfo("/Documents").Name);
            }
        }

        [Fact]
        public void SsoUsersAreKnownAnonymouslyAndSignInByAssertion()
        {
            var anon = WasabiWrapper.GetAnonymous();
            Assert.Equal(new[] { true, false }, new[] { anon.IsSSOUser("carol@acme.example"), anon.IsSSOUser(Alice) });
            var info = anon.GetSSOInfo("acme").Single();
            Assert.Equal(new[] { "saml", "https://acme.vendor.example/saml/login" }, new[] { info.SSOMethod, info.Properties["url"] });
            // Listing a folder needs a signed-in user, so the anonymous wrapper reports
            // NON-WASABI.
            anon.GetDirectory("root", false, false);
            Assert.Equal("NON-WASABI", anon.ErrorCode);
            using (var sso = new WasabiWrapper(Code, Auth, "carol@acme.example", "acme", 60000, out var userID, out _, "", "vendor.example"))
            {
                Assert.Equal(new[] { "us0000000000000003", "Carol" }, new[] { userID, sso.LI.UserNameFirst });
                var saml = "<Assertion xmlns=\"urn:oasis:names:tc:SAML:2.0:assertion\"><Subject><NameID>carol@acme.example</NameID></Subject></Assertion>";
                Assert.Equal("Cole", sso.AuthenticateSAML(Code, Auth, Convert.ToBase64String(Encoding.UTF8.GetBytes(saml)), "", out _, out _).UserNameLast);
                // Alice is not an SSO user (see above), so signing her in by SSO fails with AUTH.
                sso.AuthenticateSSO(Code, Auth, Alice, "", out _, out _);
                Assert.Equal("AUTH", sso.ErrorCode);
            }
        }

        [Fact]
        public void ChangedPasswordSignsInAndTheOldOneNoLonger()
        {
            var bob = StandIn.SignIn(Bob, "bob-pw");
            var changed = Unique("bob-");
            // The finally block restores the old password even when an assertion fails, because
            // other tests sign in as Bob with "bob-pw". The Ok after it checks that the restore
            // succeeded.
            bob.ChangePassword(changed);
            try
            {
                Assert.Equal("AUTH", new WasabiWrapper(Code, Auth, Bob, "bob-pw", "acme", 60000, "vendor.example", "").ErrorCode);
                Assert.Equal("Bob", StandIn.SignIn(Bob, changed).LI.UserNameFirst);
            }
            finally
            {
                bob.ChangePassword("bob-pw");
            }
            Ok(bob);
        }

        [Fact]
        public void AccountsByEmailFollowTheFilters()
        {
            var ww = StandIn.SignIn();
            var soap = ww.GetAccountsByEmail(Code, Auth, Alice, "alice-pw", true).Single();
            Assert.Equal(new[] { "ac10001", "Acme Corp", "acme" }, new[] { soap.AccountID, soap.CompanyName, soap.Subdomain });
            // For Bob, the first lookup finds one account, but setting the last flag to true, or
            // adding the sixth argument, leaves none.
            Assert.Equal(new[] { 1, 0, 0 }, new[] { ww.GetAccountsByEmail(Code, Auth, Bob, "bob-pw", false), ww.GetAccountsByEmail(Code, Auth, Bob, "bob-pw", true),
                ww.GetAccountsByEmail(Code, Auth, Bob, "bob-pw", false, true) }.Select(a => a.Length));
            var anon = WasabiWrapper.GetAnonymous();
            var rest = anon.GetAccountsByEmail(Alice, "alice-pw", true).Single();
            Assert.Equal(new[] { "ac10001", "acme", "https://acme.meldarix.com" }, new[] { rest.AccountID, rest.Subdomain, rest.AppControlPlane });
            Assert.Empty(anon.GetAccountsByEmail(Bob, "bob-pw", true));
        }

        [Fact]
        public void ListingsAndItemInfoDescribeTheTree()
        {
            var ww = StandIn.SignIn();
            var folder = Tree(ww);
            var flat = ww.GetDirectory(folder, false, false);
            // The flat listing starts with the folder itself, with an empty RelPath and its name
            // without the leading slash. Its direct children follow with RelPath "/", sorted here
            // because their order isn't fixed.
            Assert.Equal("|" + folder.Substring(1), flat[0].RelPath + "|" + flat[0].Name);
            Assert.Equal(new[] { "/|Sub", "/|top.txt" }, flat.Skip(1).Select(e => e.RelPath + "|" + e.Name).OrderBy(e => e));
            var top = flat.Single(e => e.Name == "top.txt");
            var sub = flat.Single(e => e.Name == "Sub");
            // "top text" is 8 bytes in UTF-8, which gives the expected SizeBytes of 8.
            Assert.Equal(new object[] { "file", "top.txt", 8L, Md5("top text") }, new object[] { top.Type, top.FileName, top.SizeBytes, top.Hash });
            Assert.Contains("/Sub/|deep.txt", ww.GetDirectoryEx(folder, true, false).Select(e => e.RelPath + "|" + e.Name));
            // With both flags set, only two entries remain: the folder ("") and one direct child
            // ("/"). The recursive listing just above also includes /Sub/deep.txt.
            Assert.Equal(new[] { "", "/" }, ww.GetDirectoryEx(folder, true, true).Select(e => e.RelPath));
            // A count of 1 matches top.txt alone, so deep.txt inside Sub is not counted for the
            // parent folder.
            Assert.Equal(1, ww.GetDirectory2(folder, false, false)[0].FileCount);
            Assert.Equal(folder + "/", ww.GetItemInfo(folder + "/top.txt").RelPath);
            Assert.Equal("top.txt", ww.GetItemInfoByID(top.ID).Name);
            Assert.Equal(top.ID, ww.GetItemInfoByPath(folder + "/top.txt").ID);
            Assert.Equal(top.Hash, ww.GetItemInfo2(top.ID).Hash);
            Assert.Equal(1, ww.GetItemInfoByID2(sub.ID).FileCount);
            var contents = ww.GetDirectoryContents(flat[0].ID);
            Assert.Equal(new[] { "file|top.txt", "folder|Sub" }, contents.Select(e => e.Type + "|" + e.Name).OrderBy(e => e));
            Assert.Equal(top.Hash, contents.Single(e => e.ID == top.ID).Hash);
            Assert.Equal(top.SizeBytes, contents.Single(e => e.ID == top.ID).SizeBytes);
            Assert.Equal(new[] { "Sub" }, ww.GetDirectoryContents(flat[0].ID, true).Select(e => e.Name));
            Assert.Contains(ww.GetDirectoryContentsFromRoot(true), e => e.ID == flat[0].ID);
            // Only a non-negative result is required; the number of hashes updated is not fixed.
            Assert.True(ww.UpdateHashes() >= 0);
            Assert.Equal(Md5("Q2 report\n"), ww.GetItemInfo("/Documents/Reports/q2.txt").Hash);
        }

        [Fact]
        public void ManageCreatesRenamesCopiesMovesAndDeletes()
        {
            var ww = StandIn.SignIn();
            var name = Unique("lib-");
            string folder = "/" + name, folderID = ww.CreateFolderIfNecessary("root", name);
            Assert.StartsWith("fo", folderID);
            // Asking again for an existing name, here with "/" as the parent, returns the same
            // folder ID instead of creating a second folder.
            Assert.Equal(folderID, ww.CreateFolderIfNecessary("/", name));
            var subID = ww.CreateFolderIfNecessary(folderID, "Sub");
            var fileID = Upload(ww, folder, "a.txt", "a text");
            Assert.True(ww.RenameFile(folder + "/a.txt", "b.txt"));
            Assert.Equal(fileID, ww.GetItemInfo(folder + "/b.txt").ID);
            var copyID = ww.CopySameFolder(fileID, "c.txt");
            Assert.Equal(new[] { copyID, ww.GetItemInfo(fileID).Hash }, new[] { ww.GetItemInfo(folder + "/c.txt").ID, ww.GetItemInfo(copyID).Hash });
            Assert.NotEqual(fileID, copyID);
            Assert.True(ww.MoveFile(copyID, subID));
            // Moving by path with a new name both moves the file and renames it to d.txt.
            Assert.True(ww.MoveFile(fileID, folder + "/Sub", "d.txt"));
            Assert.Equal(new[] { "c.txt", "d.txt" }, ww.GetDirectory(subID, false, false).Skip(1).Select(e => e.Name).OrderBy(e => e));
            Assert.True(ww.DeleteFile(copyID));
            Assert.Equal(new[] { fileID }, ww.GetDirectory(subID, false, false).Skip(1).Select(e => e.ID));
            // With true, a non-empty folder is refused with NOTEMPTY. With false, Sub is deleted
            // even though it still holds d.txt. This leaves the parent empty, so the recursive
            // listing holds only the folder itself and the final delete with true succeeds.
            Assert.Equal("False NOTEMPTY", ww.DeleteFolder(subID, true) + " " + ww.ErrorCode);
            Assert.True(ww.DeleteFolder(subID, false));
            Assert.Single(ww.GetDirectory(folder, true, false));
            Assert.True(ww.DeleteFolder(folderID, true));
            Assert.DoesNotContain(ww.GetDirectoryContentsFromRoot(true), e => e.ID == folderID);
        }

        [Fact]
        public void DownloadLinksAndTokensServeTheFilesBytes()
        {
            var ww = StandIn.SignIn();
            var id = ww.GetItemInfo(Welcome).ID;
            using (var client = new WebClient())
            {
                Assert.Equal(WelcomeText, client.DownloadString(ww.GetDownloadUrlSingleFile(Welcome)));
                // An unknown ID gives the text "ERROR" and the code NON-WASABI instead of a URL.
                Assert.Equal("ERROR NON-WASABI", ww.GetDownloadUrlSingleFile3(Unique("fi")) + " " + ww.ErrorCode);
                Assert.Equal(WelcomeText, client.DownloadString(ww.GetDownloadUrlSingleFile3(id)));
                Ok(ww);
            }
            Assert.EndsWith("/", ww.LI.StorageCenterUrl);
            var tokens = ww.GetDownloadTokensMultipleFiles(new[] { id, ww.GetItemInfo("/Documents/Reports/q1.txt").ID });
            Ok(ww);
            // Tokens come in pairs: a token at an even index, followed by the body that is posted
            // for it. Two files give four entries.
            Assert.Equal(4, tokens.Length);
            var local = Path.GetTempFileName();
            foreach (var (i, text) in new[] { (0, WelcomeText), (2, "Q1 report\n") })
            {
                var prep = Http.Send(ww.LI.StorageCenterUrl + "/downloadprepstart.ashx?dt=" + tokens[i], "text/xml", 60000, Encoding.UTF8.GetBytes(tokens[i + 1]));
                Assert.True(int.Parse(prep) >= 0, prep);
                // GetToDisk returns 0 when the download succeeds, and 4 for the unknown token
                // below.
                Assert.Equal(0u, Http.GetToDisk(ww.LI.StorageCenterUrl + "download.ashx?dt=" + tokens[i], local, 60000, null));
                Assert.Equal(text, File.ReadAllText(local));
            }
            Assert.Equal(4u, Http.GetToDisk(ww.LI.StorageCenterUrl + "download.ashx?dt=" + Unique("dt"), local, 60000, null));
            File.Delete(local);
        }

        [Fact]
        public void SharesTakeItemsAliasesAndNotices()
        {
            var ww = StandIn.SignIn();
            var folder = Tree(ww);
            var request = ww.CreateNewShareID("request", "lib request", false, false, ww.GetItemInfo(folder).ID, DateTime.Now.AddDays(7), 0, false);
            Assert.Matches("^r[0-9a-f]{16}$", request);
            Assert.NotEqual("ERROR", ww.GetUploadEncParamsAnon(request, out _));
            var send = ww.CreateNewShareID("send", "lib send", false, false, "", DateTime.Now.AddDays(7), 0, false);
            // The comma-separated list mixes an item ID and a path, and both are accepted.
            Assert.True(ww.AddItemsToShareID(send, ww.GetItemInfo(folder + "/top.txt").ID + "," + folder + "/Sub/deep.txt"));
            var email = Unique("lib-") + "@client.example";
            var alias = ww.CreateAliasForEmail(email, send);
            ww.CreateAndNotify(new[] { email });
            Ok(ww);
            Assert.Contains("Alias: " + alias + " for " + email + " on " + send, Reports());
            Assert.Contains("Notice: to " + email + " from Alice Archer <alice@acme.example> via Acme Files", Reports());
            Assert.True(ww.DeleteShareIDRecord(request));
            // Once the record is deleted, encparams for the request fail with NOTFOUND, and a
            // second delete returns False with DATABASE.
            Assert.Equal("ERROR NOTFOUND", ww.GetUploadEncParamsAnon(request, out _) + " " + ww.ErrorCode);
            Assert.Equal("False DATABASE", ww.DeleteShareIDRecord(request) + " " + ww.ErrorCode);
        }

        [Fact]
        public void OpenedItemsGiveChildrenOrATokenAndLogTheDownload()
        {
            var ww = StandIn.SignIn();
            var folder = ww.MagellanOpenItem("/Documents", false);
            Assert.True(folder.IsFolder && folder.Children.Any(c => c.Name == "welcome.txt" && c.RelPath == "/"));
            var id = ww.GetItemInfo(Welcome).ID;
            var file = ww.MagellanOpenItem2(Welcome, true, "");
            // Opening the file returns its item, the permission value 15, and a token that
            // download.ashx accepts.
            Assert.Equal(new object[] { false, id, 15 }, new object[] { file.IsFolder, file.Item.ID, file.Permissions.Value });
            using (var client = new WebClient())
                Assert.Equal(WelcomeText, client.DownloadString(ww.LI.StorageCenterUrl + "download.ashx?dt=" + file.MagellanToken));
            var opened = ww.MagellanOpenItem3(id, true, "", out var storageCenterUrl);
            Assert.Equal(ww.LI.StorageCenterUrl, storageCenterUrl);
            Assert.Contains(opened.MagellanToken, opened.PrepXml);
            // The 23 bytes and the DownloadLogInfo value must reappear in the "Download:" line of
            // the reports log.
            Assert.True(ww.MagellanLogDownload(opened.DownloadLogInfo, true, 23, DateTime.Now.AddSeconds(-1), DateTime.Now, "", "lib-host", "OK", ""));
            Assert.Contains("Download: " + opened.DownloadLogInfo + " item " + id + " complete True bytes 23", Reports());
        }

        [Fact]
        public void DevicesRegisterAndReportTheSeededWipe()
        {
            var ww = StandIn.SignIn();
            var device = ww.RegisterDeviceUser("lib laptop");
            Assert.StartsWith("dv", device);
            // Registering again with an existing device ID returns that same ID.
            Assert.Equal(device, ww.RegisterDeviceUserWithType("lib laptop", "Windows", device));
            // The seeded device has a pending wipe for Alice only. Reporting a wipe for user
            // ...02, in either list form, returns nothing and leaves Alice's wipe pending.
            // Reporting Alice returns her ID and clears the wipe, so the last check comes back
            // empty.
            Assert.Equal(new[] { AliceID }, ww.CheckWipe(Code, Auth, "dv-laptop-1"));
            Assert.Empty(ww.ReportWipe(Code, Auth, "dv-laptop-1", new List<string> { "us0000000000000002" }));
            Assert.Empty(ww.ReportWipe(Code, Auth, "dv-laptop-1", new List<DeviceUserWipe> { new DeviceUserWipe { UserID = "us0000000000000002" } }));
            Assert.Equal(new[] { AliceID }, ww.CheckWipe(Code, Auth, "dv-laptop-1"));
            Assert.Equal(new[] { AliceID }, ww.ReportWipe(Code, Auth, "dv-laptop-1", new List<DeviceUserWipe> { new DeviceUserWipe { UserID = AliceID } }));
            Assert.Empty(ww.CheckWipe(Code, Auth, "dv-laptop-1"));
            Ok(ww);
        }

        [Fact]
        public void ErrorLogsAndAppReportsAreRecorded()
        {
            var ww = StandIn.SignIn();
            var tag = Unique("lib-");
            ww.ReportError(tag, "went wrong");
            Ok(ww);
            Assert.True(ww.SendErrorLog(Code, Auth, tag, "log body", new Dictionary<string, byte[]> { { "mivoza.log", new byte[5] } }));
            // This lookup of a missing path fails on purpose. The Ok after AppReport shows that
            // the earlier error does not persist once a later call succeeds.
            ww.GetItemInfo("/" + Unique("missing-"));
            Assert.True(ww.AppReport(tag));
            Ok(ww);
            // new byte[5] appears as "(5 bytes)" in the SendErrorLog line.
            foreach (var line in new[] { "ReportError: " + tag + ": went wrong", "SendErrorLog: " + tag + ": log body [attachments: mivoza.log (5 bytes)]", "AppReport: " + Alice + " " + Code + " " + tag })
                Assert.Contains(line, Reports());
        }

        [Fact]
        public void OutlookSettingsComeFromTheAccountAndConfirmUserStoresTheUsers()
        {
            var ww = StandIn.SignIn();
            ww.GetOutlookInformation();
            Ok(ww);
            Assert.Equal(new object[] { OptionValue.On, OptionValue.Off, "10", 10485760, "<b>Sent with Acme Files</b>" },
                new object[] { ww.OI.SendAlias, ww.OI.SendLogin, ww.OI.MaxDL, ww.OI.ViolationBytes, ww.OI.BannerHTML });
            var settings = Unique("signature=");
            ww.ConfirmUser(settings);
            Ok(ww);
            Assert.Contains("ConfirmUser: " + Alice + ": " + settings, Reports());
        }

        [Fact]
        public void FailuresCarryTheServicesErrorCode()
        {
            // A wrong password does not throw. The new wrapper reports Success and Authenticated
            // as false, with the code AUTH.
            var bad = new WasabiWrapper(Code, Auth, Alice, "wrong", "acme", 60000, "vendor.example", "");
            Assert.Equal(new object[] { false, false, "AUTH" }, new object[] { bad.Success, bad.Authenticated, bad.ErrorCode });
            var ww = StandIn.SignIn();
            // A missing path gives an item with a null ID rather than null itself.
            Assert.Null(ww.GetItemInfo("/" + Unique("missing-")).ID);
            Assert.Equal("NOTFOUND", ww.ErrorCode);
            // Removing the first two characters of a GUID string and prefixing "fo" gives a
            // folder-style ID that matches no folder. The code is NON-WASABI, while the message
            // still carries NOTFOUND.
            Assert.Empty(ww.GetDirectoryContents("fo" + Guid.NewGuid().ToString().Substring(2)));
            Assert.Equal("NON-WASABI", ww.ErrorCode);
            Assert.Contains("NOTFOUND", ww.ErrorMessage);
            // Logout itself succeeds, but every later call is refused with AUTH.
            ww.Logout();
            Ok(ww);
            ww.GetDirectory("root", false, false);
            Assert.Equal("AUTH", ww.ErrorCode);
        }
    }
}
