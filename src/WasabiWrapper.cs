/*
 * Wraps a SOAP web-service client and a JSON REST endpoint in one stateful object. A constructor
 * builds the client URL from a subdomain and TLD, then authenticates and keeps the returned
 * LoginInformation in LI, whose AuthenticationID most later calls send along. Most public calls
 * catch their exceptions instead of throwing. They record the outcome in Success, ErrorCode,
 * ErrorMessage and InnerException, and return a placeholder such as "ERROR", false, -1, null or an
 * empty collection, so callers must check Success after each call. Uploads take a single-chunk,
 * streaming, resumable or threaded path. Each path either builds storage-center URLs itself or
 * gets them from the REST API when encParams starts with "PrivateZone", and progress reaches
 * callers through StatusHolder and the StatusHandler delegate.
 */
using LitJson;
using MeldaRix.Services.FileTransfer;
using MeldaRix.Services.FileTransfer.Model;
using MeldaRix.Services.Threading.Model;
using MeldaRix.Services.WasabiWS;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Services.Protocols;

namespace MeldaRix.Services
{
    /// <summary>
    /// Each wrapped call overwrites the public status fields, so they describe only the most recent
    /// call. An instance has to be configured (ConfigureWasabi) before any SOAP or REST call, and
    /// authenticated before calls that read LI.
    /// </summary>
    public class WasabiWrapper : IDisposable
    {
        /// <summary>
        /// 600000 ms is ten minutes. The field is static and the WasabiTimeoutMs setter overwrites
        /// it, so instances created later through the parameterless constructor start with the last
        /// timeout set on any instance.
        /// </summary>
        private static int defaultWasabiTimeoutMs = 600000;
        /// <summary>
        /// Ten minutes, shared by every instance. Get, Send and the threaded uploader read it.
        /// CallRestApi does not.
        /// </summary>
        private static int _httpTimeoutMs = 600000;
        /// <summary>
        /// CallRestApi sends parameters with these exact names as HTTP headers and puts every other
        /// parameter in the query string. This keeps the username and password out of the request
        /// URL.
        /// </summary>
        private static List<string> HeaderParameters = new List<string>()
    {
      "username",
      "password"
    };
        /// <summary>
        /// The per-instance SOAP timeout. A constructor sets it before calling ConfigureWasabi,
        /// because ConfigureWasabi copies it onto the new client through the WasabiTimeoutMs
        /// getter.
        /// </summary>
        private int _wasabiTimeoutMs;
        private bool _disposed = false;
        /// <summary>
        /// Read only inside ConfigureWasabi, so a change affects only clients configured
        /// afterwards.
        /// </summary>
        public static bool UseGzipCompression = true;
        /// <summary>
        /// Null until ConfigureWasabi runs. Each ConfigureWasabi call replaces it with a new client
        /// that has an empty cookie container, so any cookie-held session on the old client is
        /// lost.
        /// </summary>
        public WrappedWasabiWS wasabi;
        /// <summary>
        /// Set only by a successful authentication call. If it is null, calls that read LI inside
        /// their try record a NON-WASABI error built from the resulting NullReferenceException.
        /// </summary>
        public LoginInformation LI;
        public OutlookInformation OI = null;
        public bool Success;
        public string ErrorCode;
        public string ErrorMessage;
        public Exception InnerException;
        /// <summary>
        /// Set to true by any successful authenticate method. Clone checks it. Logout does not
        /// reset it.
        /// </summary>
        public bool Authenticated;
        /// <summary>
        /// Holds the IP given to a constructor. Clone uses its length to decide which constructor
        /// re-creates the session.
        /// </summary>
        private string knownIP = "";
        /// <summary>
        /// This field and the credential fields below let Clone log in again. mySubdomain and myTLD
        /// also form the host name that CallRestApi uses.
        /// </summary>
        private string myAppCode;
        private string myAuthString;
        private string myUsername;
        private string myPassword;
        private string mySubdomain;
        private string myTLD;

        /// <summary>
        /// Leaves wasabi null and takes the static default timeout. ConfigureWasabi must run before
        /// any call, as GetAnonymous does.
        /// </summary>
        public WasabiWrapper()
        {
            this.Authenticated = false;
            this._wasabiTimeoutMs = WasabiWrapper.defaultWasabiTimeoutMs;
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so the timeout comes only from the
        /// argument. The login goes through AuthenticateDevice with an empty IP address.
        /// </summary>
        public WasabiWrapper(string applicationCode, string applicationAuthString, string username, string password, string subdomain, int timeout, string tld = "meldarix.com", string deviceID = "")
        {
            this._wasabiTimeoutMs = timeout;
            this.ConfigureWasabi(subdomain, tld);
            // If configuration fails, the constructor stops with Success false, no stored
            // credentials and Authenticated false. Callers must check one of these flags after
            // construction.
            if (!this.Success)
                return;
            this.myAppCode = applicationCode;
            this.myAuthString = applicationAuthString;
            this.myUsername = username;
            this.myPassword = password;
            this.mySubdomain = subdomain;
            string userID;
            string accountID;
            // The user and account IDs returned through the out parameters are not kept.
            this.AuthenticateDevice(applicationCode, applicationAuthString, username, password, "", deviceID, out userID, out accountID, "");
            if (!this.Success)
                return;
            this.Authenticated = true;
        }

        /// <summary>
        /// Takes the static default timeout from this() and always uses the default TLD. The login
        /// goes through plain Authenticate, with no IP or device.
        /// </summary>
        public WasabiWrapper(string applicationCode, string applicationAuthString, string username, string password, string subdomain)
          : this()
        {
            this.ConfigureWasabi(subdomain, "meldarix.com");
            if (!this.Success)
                return;
            this.myAppCode = applicationCode;
            this.myAuthString = applicationAuthString;
            this.myUsername = username;
            this.myPassword = password;
            this.mySubdomain = subdomain;
            this.Authenticate(applicationCode, applicationAuthString, username, password);
            if (!this.Success)
                return;
            this.Authenticated = true;
        }

        /// <summary>
        /// Both out parameters are set to "" first so they hold a value on every early return. The
        /// IP is stored in knownIP, so Clone re-creates such an instance through this same
        /// constructor.
        /// </summary>
        public WasabiWrapper(string applicationCode, string applicationAuthString, string username, string password, string subdomain, out string userID, out string accountID, string usersIP = "", string tld = "meldarix.com", string deviceID = "")
          : this()
        {
            userID = "";
            accountID = "";
            this.ConfigureWasabi(subdomain, tld);
            if (!this.Success)
                return;
            this.myAppCode = applicationCode;
            this.myAuthString = applicationAuthString;
            this.myUsername = username;
            this.myPassword = password;
            this.mySubdomain = subdomain;
            this.knownIP = usersIP;
            this.AuthenticateDevice(applicationCode, applicationAuthString, username, password, usersIP, deviceID, out userID, out accountID, "");
            if (!this.Success)
                return;
            this.Authenticated = true;
        }

        /// <summary>
        /// Single-sign-on constructor. It stores no username or password, so those fields keep
        /// their defaults and Clone passes them as they are.
        /// </summary>
        public WasabiWrapper(string applicationCode, string applicationAuthString, string assertString, string subdomain, int timeout, out string userID, out string accountID, string usersIP = "", string tld = "meldarix.com")
          : this()
        {
            userID = "";
            accountID = "";
            // Assigned after this() has set the default, so the given timeout is in place before
            // ConfigureWasabi copies it onto the client.
            this._wasabiTimeoutMs = timeout;
            this.ConfigureWasabi(subdomain, tld);
            if (!this.Success)
                return;
            this.myAppCode = applicationCode;
            this.myAuthString = applicationAuthString;
            this.mySubdomain = subdomain;
            this.knownIP = usersIP;
            this.AuthenticateSSO(applicationCode, applicationAuthString, assertString, usersIP, out userID, out accountID);
            if (!this.Success)
                return;
            this.Authenticated = true;
        }

        /// <summary>
        /// Does not chain to this(). usersIP is always empty here, so knownIP ends up "" and the
        /// SAML call receives no IP.
        /// </summary>
        public WasabiWrapper(string applicationCode, string applicationAuthString, string samlToken, string subdomain, int timeout, out string userID, out string accountID, string tld = "meldarix.com")
        {
            string usersIP = "";
            userID = "";
            accountID = "";
            this._wasabiTimeoutMs = timeout;
            this.ConfigureWasabi(subdomain, tld);
            if (!this.Success)
                return;
            this.myAppCode = applicationCode;
            this.myAuthString = applicationAuthString;
            this.mySubdomain = subdomain;
            this.knownIP = usersIP;
            this.AuthenticateSAML(applicationCode, applicationAuthString, samlToken, usersIP, out userID, out accountID);
            if (!this.Success)
                return;
            this.Authenticated = true;
        }

        /// <summary>
        /// Builds a new session by logging in again with the stored credentials rather than copying
        /// this one. The clone therefore gets its own client, cookie container and
        /// LoginInformation, and no device ID.
        /// </summary>
        public WasabiWrapper Clone()
        {
            if (!this.Authenticated)
            {
                // An unauthenticated instance returns null. The error is recorded on this
                // instance, not on a new one.
                this.Success = false;
                this.ErrorCode = "WASABI";
                this.ErrorMessage = "Cannot Clone() an unauthenticated instance of WasabiWrapper";
                return null;
            }
            // A non-empty IP selects the IP constructor, which takes the static default timeout.
            // Otherwise the timeout constructor passes this instance's timeout.
            if (this.knownIP.Length > 0)
            {
                string loggedInUserID;
                string loggedInAccountID;
                return new WasabiWrapper(this.myAppCode, this.myAuthString, this.myUsername, this.myPassword, this.mySubdomain, out loggedInUserID, out loggedInAccountID, this.knownIP, this.myTLD, "");
            }
            else
                return new WasabiWrapper(this.myAppCode, this.myAuthString, this.myUsername, this.myPassword, this.mySubdomain, this.WasabiTimeoutMs, this.myTLD);
        }

        /// <summary>
        /// Configures a client for subdomain "g" on the default TLD without logging in, so LI stays
        /// null. Only calls that take application credentials directly, or need no login, work on
        /// the result.
        /// </summary>
        public static WasabiWrapper GetAnonymous()
        {
            WasabiWrapper wasabiWrapper = new WasabiWrapper();
            wasabiWrapper.ConfigureWasabi("g", "meldarix.com");
            return wasabiWrapper;
        }

        public void ConfigureWasabi(string subdomain, string tld = "meldarix.com")
        {
            try
            {
                string scheme = "https";
                if (tld.EndsWith(".local"))
                    scheme = "http";
                this.wasabi = new WrappedWasabiWS();
                this.wasabi.CookieContainer = new CookieContainer();
                // Sends the credentials of the current security context to servers that ask for
                // integrated authentication.
                this.wasabi.Credentials = CredentialCache.DefaultCredentials;
                this.wasabi.Url = string.Format("{0}://{1}.{2}/wasabi/wasabi.asmx", scheme, subdomain, tld);
                this.wasabi.Timeout = this.WasabiTimeoutMs;
                this.wasabi.EnableDecompression = WasabiWrapper.UseGzipCompression;
                // Recorded so CallRestApi and Clone target the same host as the SOAP client.
                this.mySubdomain = subdomain;
                this.myTLD = tld;
                this._SetSucessValues();
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
        }

        /// <summary>
        /// On success, LI is replaced and returned. On failure, LI keeps its earlier value and a
        /// new empty LoginInformation is returned, so callers must check Success rather than the
        /// returned object. The other authenticate methods below follow the same pattern.
        /// </summary>
        public LoginInformation Authenticate(string applicationCode, string applicationAuthString, string username, string password)
        {
            try
            {
                this.LI = this.wasabi.Authenticate(applicationCode, applicationAuthString, username, password);
                this._SetSucessValues();
                this.Authenticated = true;
                return this.LI;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            // Reached only after one of the catch blocks has recorded the error.
            return new LoginInformation();
        }

        /// <summary>
        /// The device variant of login. The out IDs are preset to "" so they hold a value when the
        /// SOAP call throws.
        /// </summary>
        public LoginInformation AuthenticateDevice(string applicationCode, string applicationAuthString, string username, string password, string usersIPAddress, string deviceID, out string loggedInUserID, out string loggedInAccountID, string deviceType = "")
        {
            loggedInUserID = "";
            loggedInAccountID = "";
            try
            {
                this.LI = this.wasabi.AuthenticateDevice(applicationCode, applicationAuthString, username, password, usersIPAddress, deviceID, out loggedInUserID, out loggedInAccountID);
                this._SetSucessValues();
                this.Authenticated = true;
                return this.LI;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return new LoginInformation();
        }

        /// <summary>
        /// Like AuthenticateDevice but without a device ID. It also returns the logged-in user and
        /// account IDs.
        /// </summary>
        public LoginInformation Authenticate2(string applicationCode, string applicationAuthString, string username, string password, string usersIPAddress, out string loggedInUserID, out string loggedInAccountID)
        {
            loggedInUserID = "";
            loggedInAccountID = "";
            try
            {
                this.LI = this.wasabi.Authenticate2(applicationCode, applicationAuthString, username, password, usersIPAddress, out loggedInUserID, out loggedInAccountID);
                this._SetSucessValues();
                this.Authenticated = true;
                return this.LI;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return new LoginInformation();
        }

        /// <summary>
        /// Logs in with an assertion string instead of a password. The result and failure handling
        /// match Authenticate.
        /// </summary>
        public LoginInformation AuthenticateSSO(string applicationCode, string applicationAuthString, string assertString, string usersIPAddress, out string loggedInUserID, out string loggedInAccountID)
        {
            loggedInUserID = "";
            loggedInAccountID = "";
            try
            {
                this.LI = this.wasabi.AuthenticateSSO(applicationCode, applicationAuthString, assertString, usersIPAddress, out loggedInUserID, out loggedInAccountID);
                this._SetSucessValues();
                this.Authenticated = true;
                return this.LI;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return new LoginInformation();
        }

        /// <summary>
        /// Logs in with a SAML token string. LI and Authenticated are set only when the SOAP call
        /// returns.
        /// </summary>
        public LoginInformation AuthenticateSAML(string applicationCode, string applicationAuthString, string samlTokenString, string usersIPAddress, out string loggedInUserID, out string loggedInAccountID)
        {
            loggedInUserID = "";
            loggedInAccountID = "";
            try
            {
                this.LI = this.wasabi.AuthenticateSAML(applicationCode, applicationAuthString, samlTokenString, usersIPAddress, out loggedInUserID, out loggedInAccountID);
                this._SetSucessValues();
                this.Authenticated = true;
                return this.LI;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return new LoginInformation();
        }

        /// <summary>
        /// Logs in with an existing authentication ID and records the new LoginInformation.
        /// </summary>
        public LoginInformation AuthenticateAuthID(string applicationCode, string applicationAuthString, string authID, string usersIPAddress, out string loggedInUserID, out string loggedInAccountID)
        {
            loggedInUserID = "";
            loggedInAccountID = "";
            try
            {
                this.LI = this.wasabi.AuthenticateAuthID(applicationCode, applicationAuthString, authID, usersIPAddress, out loggedInUserID, out loggedInAccountID);
                this._SetSucessValues();
                this.Authenticated = true;
                return this.LI;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return new LoginInformation();
        }

        /// <summary>
        /// Needs a prior login, because it sends LI's authentication ID and e-mail address together
        /// with the new password.
        /// </summary>
        public void ChangePassword(string newPassword)
        {
            try
            {
                this.wasabi.ChangePassword(this.LI.AuthenticationID, this.LI.UserEmailAddress, newPassword);
                this._SetSucessValues();
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
        }

        /// <summary>
        /// Stores the result in OI instead of returning it. After a failure, OI keeps whatever the
        /// last successful call left.
        /// </summary>
        public void GetOutlookInformation()
        {
            try
            {
                this.OI = this.wasabi.GetOutlookInformation(this.LI.AuthenticationID);
                this._SetSucessValues();
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
        }

        public void ConfirmUser(string settings)
        {
            try
            {
                this.wasabi.ConfirmUser(this.LI.AuthenticationID, settings);
                this._SetSucessValues();
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
        }

        /// <summary>
        /// Ends the server session for LI's authentication ID. LI and Authenticated are left
        /// unchanged.
        /// </summary>
        public void Logout()
        {
            try
            {
                this.wasabi.Logout(this.LI.AuthenticationID);
                this._SetSucessValues();
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
        }

        /// <summary>
        /// Runs the disposing path, then suppresses the finalizer so it does not call Logout a
        /// second time.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Logs out on both the Dispose and finalizer paths. _disposed turns later calls into
        /// no-ops. Logout records its errors in the status fields instead of throwing, so disposing
        /// an instance that never logged in does not throw from here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
                return;
            this.Logout();
            this._disposed = true;
        }

        /// <summary>
        /// Runs only when Dispose was never called.
        /// </summary>
        ~WasabiWrapper()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Returns the alias created on the server, or "ERROR" when the call fails.
        /// </summary>
        public string CreateAliasForEmail(string email, string shareID)
        {
            try
            {
                string alias = this.wasabi.CreateAliasForEmail(this.LI.AuthenticationID, email, shareID);
                this._SetSucessValues();
                return alias;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return "ERROR";
        }

        /// <summary>
        /// Sends notifications using the caller's name and e-mail address from LI, together with a
        /// system name taken from the plan features.
        /// </summary>
        public void CreateAndNotify(string[] emails)
        {
            try
            {
                string SystemName = "MeldaRix";
                // Takes the first plan feature that starts with "SystemName=" and uses the rest of
                // it as the name. For example, "SystemName=Acme Files" gives "Acme Files". Without
                // such a feature, the built-in default is used.
                foreach (string str in this.LI.PlanFeatures)
                {
                    if (str.StartsWith("SystemName="))
                    {
                        SystemName = str.Replace("SystemName=", "");
                        break;
                    }
                }
                this.wasabi.CreateAndNotify(this.LI.AuthenticationID, emails, this.LI.UserEmailAddress, this.LI.UserNameFirst, this.LI.UserNameLast, SystemName);
                this._SetSucessValues();
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
        }

        /// <summary>
        /// Returns the folder ID from the server, or "ERROR" on failure.
        /// </summary>
        public string CreateFolderIfNecessary(string parentIdOrPath, string newFolderName)
        {
            try
            {
                string folderID = this.wasabi.CreateFolderIfNecessary(this.LI.AuthenticationID, parentIdOrPath, newFolderName);
                this._SetSucessValues();
                return folderID;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return "ERROR";
        }

        /// <summary>
        /// The server's false reply is passed through with Success true, so only Success tells a
        /// failed call from a file that was not deleted.
        /// </summary>
        public bool DeleteFile(string itemIDOrPath)
        {
            try
            {
                bool deleted = this.wasabi.DeleteFile(this.LI.AuthenticationID, itemIDOrPath);
                this._SetSucessValues();
                return deleted;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return false;
        }

        public bool DeleteFolder(string sfIDorPath, bool failIfFolderNotEmpty)
        {
            try
            {
                bool deleted = this.wasabi.DeleteFolder(this.LI.AuthenticationID, sfIDorPath, failIfFolderNotEmpty);
                this._SetSucessValues();
                return deleted;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return false;
        }

        /// <summary>
        /// On failure, it returns a one-element array whose only slot is null, not an empty array.
        /// GetDirectory2 returns an empty array instead.
        /// </summary>
        public DirectoryEntry[] GetDirectory(string parentIdOrPath, bool recursive, bool foldersOnly)
        {
            try
            {
                DirectoryEntry[] directoryEntryArray = DirectoryEntry.CopyArray(this.wasabi.GetDirectory(this.LI.AuthenticationID, parentIdOrPath, recursive, foldersOnly));
                this._SetSucessValues();
                return directoryEntryArray;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return new DirectoryEntry[1];
        }

        /// <summary>
        /// Same shape and failure result as GetDirectory, but through the service's extended
        /// listing call.
        /// </summary>
        public DirectoryEntry[] GetDirectoryEx(string parentIdOrPath, bool recursive, bool foldersOnly)
        {
            try
            {
                DirectoryEntry[] directoryEntryArray = DirectoryEntry.CopyArray(this.wasabi.GetDirectoryEx(this.LI.AuthenticationID, parentIdOrPath, recursive, foldersOnly));
                this._SetSucessValues();
                return directoryEntryArray;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return new DirectoryEntry[1];
        }

        /// <summary>
        /// On failure, it returns an empty array, unlike the DirectoryEntry versions above.
        /// </summary>
        public DirectoryEntry2[] GetDirectory2(string parentIdOrPath, bool recursive, bool foldersOnly)
        {
            try
            {
                DirectoryEntry2[] directoryEntryArray = DirectoryEntry2.CopyArray(this.wasabi.GetDirectory2(this.LI.AuthenticationID, parentIdOrPath, recursive, foldersOnly));
                this._SetSucessValues();
                return directoryEntryArray;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return new DirectoryEntry2[0];
        }

        /// <summary>
        /// On failure, it returns a one-element array holding "ERROR", so the placeholder has the
        /// same type as real tokens.
        /// </summary>
        public string[] GetDownloadTokensMultipleFiles(string[] itemIds)
        {
            try
            {
                string[] tokens = this.wasabi.GetDownloadTokensMultipleFiles(this.LI.AuthenticationID, itemIds);
                this._SetSucessValues();
                return tokens;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return new string[1] { "ERROR" };
        }

        /// <summary>
        /// Returns the count reported by the server, or -1 when the call fails.
        /// </summary>
        public int UpdateHashes()
        {
            try
            {
                int num = this.wasabi.UpdateHashes(this.LI.AuthenticationID);
                this._SetSucessValues();
                return num;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return -1;
        }

        public string GetDownloadUrlSingleFile(string sfIDorPath)
        {
            try
            {
                string storageCenterUrl;
                string url = this.wasabi.GetDownloadUrlSingleFile2(this.LI.AuthenticationID, sfIDorPath, out storageCenterUrl);
                this.LI.StorageCenterUrl = storageCenterUrl.TrimEnd('/') + "/";
                this._SetSucessValues();
                return url;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return "ERROR";
        }

        /// <summary>
        /// Uses the REST "file/download" operation instead of SOAP. Every exception, SOAP faults
        /// included, is recorded as NON-WASABI.
        /// </summary>
        public string GetDownloadUrlSingleFile3(string id)
        {
            try
            {
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add("id", id);
                dictionary.Add("authid", this.LI.AuthenticationID);
                // The REST reply's value is returned as text.
                string url = this.CallRestApi("file", "download", dictionary, false).ToString();
                this._SetSucessValues();
                return url;
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
                return "ERROR";
            }
        }

        /// <summary>
        /// Wraps the SOAP item record in a DirectoryEntry. On failure, it returns a default
        /// DirectoryEntry, so Success must be checked.
        /// </summary>
        public DirectoryEntry GetItemInfo(string IDorPath)
        {
            try
            {
                DirectoryEntry directoryEntry = new DirectoryEntry(this.wasabi.GetItemInfo(this.LI.AuthenticationID, IDorPath));
                this._SetSucessValues();
                return directoryEntry;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return new DirectoryEntry();
        }

        /// <summary>
        /// Looks an item up by ID only. The result and failure value are as in GetItemInfo.
        /// </summary>
        public DirectoryEntry GetItemInfoByID(string ID)
        {
            try
            {
                DirectoryEntry directoryEntry = new DirectoryEntry(this.wasabi.GetItemInfoByID(this.LI.AuthenticationID, ID));
                this._SetSucessValues();
                return directoryEntry;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return new DirectoryEntry();
        }

        /// <summary>
        /// The DirectoryEntry2 form of GetItemInfo. On failure, it returns a default
        /// DirectoryEntry2.
        /// </summary>
        public DirectoryEntry2 GetItemInfo2(string IDorPath)
        {
            try
            {
                DirectoryEntry2 directoryEntry2 = new DirectoryEntry2(this.wasabi.GetItemInfo2(this.LI.AuthenticationID, IDorPath));
                this._SetSucessValues();
                return directoryEntry2;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return new DirectoryEntry2();
        }

        public DirectoryEntry2 GetItemInfoByID2(string ID)
        {
            try
            {
                DirectoryEntry2 directoryEntry2 = new DirectoryEntry2(this.wasabi.GetItemInfoByID2(this.LI.AuthenticationID, ID));
                this._SetSucessValues();
                return directoryEntry2;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return new DirectoryEntry2();
        }

        /// <summary>
        /// Looks an item up by path only, with the same result and failure handling as GetItemInfo.
        /// </summary>
        public DirectoryEntry GetItemInfoByPath(string path)
        {
            try
            {
                DirectoryEntry directoryEntry = new DirectoryEntry(this.wasabi.GetItemInfoByPath(this.LI.AuthenticationID, path));
                this._SetSucessValues();
                return directoryEntry;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return new DirectoryEntry();
        }

        /// <summary>
        /// Needs no login, because the application credentials and the user's e-mail address and
        /// password go directly to the service. It works on an instance from GetAnonymous. On
        /// failure, it returns an empty array.
        /// </summary>
        public AccountInfo[] GetAccountsByEmail(string applicationCode, string applicationAuthString, string email, string password, bool employeesOnly, bool requireHomeFolders = false)
        {
            try
            {
                AccountInfo[] accountInfoArray = AccountInfo.CopyArray(this.wasabi.GetAccountsByEmailPasswordRequireHomeFolders(applicationCode, applicationAuthString, email, password, employeesOnly, requireHomeFolders));
                this._SetSucessValues();
                return accountInfoArray;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return new AccountInfo[0];
        }

        /// <summary>
        /// Needs no login. On failure, both the result and authID are "ERROR", which satisfies the
        /// out-parameter rule on every path.
        /// </summary>
        public string GetStorageCenterUrlAndAuthID(out string authID)
        {
            try
            {
                string storageCenterUrl = this.wasabi.GetStorageCenterUrlAndAuthID(out authID);
                this._SetSucessValues();
                return storageCenterUrl;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            authID = "ERROR";
            return "ERROR";
        }

        /// <summary>
        /// With useFolderDefault true, the expiration days value 0 is never sent.
        /// </summary>
        public string GetUploadEncParams(string parentIDorPath)
        {
            return this.GetUploadEncParams(parentIDorPath, 0, true);
        }

        /// <summary>
        /// Converts the date to whole days from now, truncated toward zero. A date 36 hours ahead
        /// gives 1, and a past date gives a negative count. DateTime.MaxValue sets neverExpire, so
        /// -1 is sent instead.
        /// </summary>
        public string GetUploadEncParams(string parentIDorPath, DateTime expirationDate)
        {
            int expirationDays = expirationDate.Subtract(DateTime.Now).Days;
            return this.GetUploadEncParams(parentIDorPath, expirationDays, false, expirationDate == DateTime.MaxValue);
        }

        /// <summary>
        /// Builds a REST "file/upload-wasabi-prep" request. expirationDays is sent only when the
        /// folder default is not used, as -1 for never or as the given count. tool is added only
        /// when the app code yields one. The text of the JSON value is returned, or "ERROR" on
        /// failure.
        /// </summary>
        public string GetUploadEncParams(string parentIDorPath, int expirationDays, bool useFolderDefault = true, bool neverExpire = false)
        {
            try
            {
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add("pid", parentIDorPath);
                dictionary.Add("authid", this.LI.AuthenticationID);
                if (!useFolderDefault)
                    dictionary.Add("expirationDays", (neverExpire ? -1 : expirationDays).ToString());
                // The tool name is the part of the application code before the first dot.
                string tool = this.GetToolFromAppCode();
                if (!string.IsNullOrEmpty(tool))
                    dictionary.Add("tool", tool);
                JsonData data = this.CallRestApi("file", "upload-wasabi-prep", dictionary, false);
                this._SetSucessValues();
                return data.ToString();
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return "ERROR";
        }

        /// <summary>
        /// Anonymous variant of the upload-parameter request. On failure, both the return value and
        /// authID are "ERROR".
        /// </summary>
        public string GetUploadEncParamsAnon(string parentIDorPath, out string authID)
        {
            try
            {
                string encParams = this.wasabi.GetUploadEncParamsAnon(parentIDorPath, out authID);
                this._SetSucessValues();
                return encParams;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            authID = "ERROR";
            return "ERROR";
        }

        /// <summary>
        /// Sends the subject and message without an authentication ID, so it works without a login.
        /// </summary>
        public void ReportError(string subject, string message)
        {
            try
            {
                this.wasabi.ReportError(subject, message);
                this._SetSucessValues();
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
        }

        /// <summary>
        /// Returns the new share ID, or "ERROR" on failure. The expiration date goes to the service
        /// unchanged.
        /// </summary>
        public string CreateNewShareID(string type, string title, bool requireLogin, bool requireUserInfo, string parentID, DateTime expirationDate, int maxDownloads, bool notify)
        {
            try
            {
                string shareID = this.wasabi.CreateNewShareID(this.LI.AuthenticationID, type, title, requireLogin, requireUserInfo, parentID, expirationDate, maxDownloads, notify);
                this._SetSucessValues();
                return shareID;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return "ERROR";
        }

        /// <summary>
        /// Unlike DeleteFile, a false reply from the service counts as a failure here and is
        /// recorded with code DATABASE.
        /// </summary>
        public bool AddItemsToShareID(string shareID, string itemIDsCommaSeparated)
        {
            try
            {
                if (this.wasabi.AddItemsToShareID_2(this.LI.AuthenticationID, shareID, itemIDsCommaSeparated))
                {
                    this._SetSucessValues();
                    return true;
                }
                this._SetErrorValues("DATABASE", "DbLog returned false", null);
                return false;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return false;
        }

        /// <summary>
        /// Sends no authentication ID. A false reply is recorded as a DATABASE error, as in
        /// AddItemsToShareID.
        /// </summary>
        public bool DeleteShareIDRecord(string shareID)
        {
            try
            {
                if (this.wasabi.DeleteShareIDRecord(shareID))
                {
                    this._SetSucessValues();
                    return true;
                }
                this._SetErrorValues("DATABASE", "DbLog returned false", null);
                return false;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return false;
        }

        public bool RenameFile(string itemIdOrPath, string newFilename)
        {
            try
            {
                bool renamed = this.wasabi.RenameFile(this.LI.AuthenticationID, itemIdOrPath, newFilename);
                this._SetSucessValues();
                return renamed;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return false;
        }

        /// <summary>
        /// A null or empty new ID counts as failure, with code NON-WASABI and an empty message.
        /// Every failure returns "".
        /// </summary>
        public string CopySameFolder(string itemIdOrPath, string newFilename)
        {
            string newItemID;
            try
            {
                newItemID = this.wasabi.CopySameFolder(this.LI.AuthenticationID, itemIdOrPath, newFilename);
                if (!string.IsNullOrEmpty(newItemID))
                {
                    this._SetSucessValues();
                    return newItemID;
                }
                this._SetErrorValues("NON-WASABI", "", null);
                return "";
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return "";
        }

        /// <summary>
        /// Moves an item to a new parent and keeps its name. The server's boolean is passed
        /// through.
        /// </summary>
        public bool MoveFile(string itemIdOrPath, string newParentIdOrPath)
        {
            try
            {
                bool moved = this.wasabi.MoveFile(this.LI.AuthenticationID, itemIdOrPath, newParentIdOrPath);
                this._SetSucessValues();
                return moved;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return false;
        }

        /// <summary>
        /// Moves an item and renames it in one call.
        /// </summary>
        public bool MoveFile(string itemIdOrPath, string newParentIdOrPath, string newFilename)
        {
            try
            {
                bool moved = this.wasabi.MoveFile(this.LI.AuthenticationID, itemIdOrPath, newParentIdOrPath, newFilename);
                this._SetSucessValues();
                return moved;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return false;
        }

        /// <summary>
        /// Registers the device with an empty device type.
        /// </summary>
        public string RegisterDeviceUser(string deviceName, string deviceID = null)
        {
            return this.RegisterDeviceUserWithType(deviceName, string.Empty, deviceID);
        }

        /// <summary>
        /// Returns the server's device user ID, or "" on failure.
        /// </summary>
        public string RegisterDeviceUserWithType(string deviceName, string deviceType, string deviceID = null)
        {
            try
            {
                string deviceUserID = this.wasabi.RegisterDeviceUserWithType(this.LI.AuthenticationID, deviceName, deviceType, deviceID);
                this._SetSucessValues();
                return deviceUserID;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return "";
        }

        /// <summary>
        /// Uses application credentials, not LI. On failure, it returns an empty list, which looks
        /// like "nothing to wipe", so Success must be checked.
        /// </summary>
        public List<string> CheckWipe(string applicationCode, string applicationAuthString, string deviceID)
        {
            try
            {
                List<string> list = new List<string>(this.wasabi.CheckWipe(applicationCode, applicationAuthString, deviceID));
                this._SetSucessValues();
                return list;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return new List<string>();
        }

        /// <summary>
        /// Returns null on failure, unlike CheckWipe. This overload reports wiped users as plain ID
        /// strings.
        /// </summary>
        public List<string> ReportWipe(string applicationCode, string applicationAuthString, string deviceID, List<string> wipedUserIDs)
        {
            try
            {
                List<string> list = new List<string>(this.wasabi.ReportWipe(applicationCode, applicationAuthString, deviceID, wipedUserIDs.ToArray()));
                this._SetSucessValues();
                return list;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return null;
        }

        /// <summary>
        /// The same report, but sends DeviceUserWipe records instead of ID strings.
        /// </summary>
        public List<string> ReportWipe(string applicationCode, string applicationAuthString, string deviceID, List<DeviceUserWipe> wipedUsers)
        {
            try
            {
                List<string> list = new List<string>(this.wasabi.ReportWipe(applicationCode, applicationAuthString, deviceID, wipedUsers.ToArray()));
                this._SetSucessValues();
                return list;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return null;
        }

        /// <summary>
        /// Each dictionary entry becomes one attachment, with the key as the file name and the
        /// bytes as its data. A null dictionary throws inside the try and is recorded as
        /// NON-WASABI.
        /// </summary>
        public bool SendErrorLog(string applicationCode, string applicationAuthString, string subject, string body, Dictionary<string, byte[]> attachments)
        {
            try
            {
                List<EmailAttachment> list = new List<EmailAttachment>();
                foreach (KeyValuePair<string, byte[]> keyValuePair in attachments)
                    list.Add(new EmailAttachment()
                    {
                        Name = keyValuePair.Key,
                        Data = keyValuePair.Value
                    });
                bool sent = this.wasabi.SendErrorLog(applicationCode, applicationAuthString, subject, body, list.ToArray());
                this._SetSucessValues();
                return sent;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return false;
        }

        /// <summary>
        /// Wraps the SOAP reply in the local OpenFileInformation type, and returns null on failure.
        /// </summary>
        public OpenFileInformation MagellanOpenItem(string itemIDorPath, bool startPrep)
        {
            try
            {
                OpenFileInformation openFileInformation = new OpenFileInformation(this.wasabi.MagellanOpenItem(this.LI.AuthenticationID, itemIDorPath, startPrep));
                this._SetSucessValues();
                return openFileInformation;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return null;
        }

        /// <summary>
        /// Sends the hash of a cached copy as well. The prep status from the out parameter is
        /// folded into the result.
        /// </summary>
        public OpenFileInformation MagellanOpenItem2(string itemIDorPath, bool startPrep, string hashOfCachedFile)
        {
            try
            {
                int prepStatus;
                WasabiWS.OpenFileInformation reply = this.wasabi.MagellanOpenItem2(this.LI.AuthenticationID, itemIDorPath, startPrep, hashOfCachedFile, out prepStatus);
                OpenFileInformation openFileInformation = new OpenFileInformation(reply, prepStatus);
                this._SetSucessValues();
                return openFileInformation;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return null;
        }

        /// <summary>
        /// Also returns the storage center URL used for preparation. It is preset to "" so it has a
        /// value on every path.
        /// </summary>
        public OpenFileInformation MagellanOpenItem3(string itemIDorPath, bool startPrep, string hashOfCachedFile, out string prepStorageCenterUrl)
        {
            prepStorageCenterUrl = "";
            try
            {
                int prepStatus;
                WasabiWS.OpenFileInformation reply = this.wasabi.MagellanOpenItem3(this.LI.AuthenticationID, itemIDorPath, startPrep, hashOfCachedFile, out prepStatus, out prepStorageCenterUrl);
                OpenFileInformation openFileInformation = new OpenFileInformation(reply, prepStatus);
                this._SetSucessValues();
                return openFileInformation;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return null;
        }

        /// <summary>
        /// Converts both times to UTC ticks (100-ns units) before sending. It returns true whenever
        /// the SOAP call completes without an exception.
        /// </summary>
        public bool MagellanLogDownload(string downloadLogInfo, bool isComplete, long bytesDownloaded, DateTime startTime, DateTime endTime, string ipAddress, string serverName, string status, string statusDetail)
        {
            try
            {
                this.wasabi.MagellanLogDownload(this.LI.AuthenticationID, downloadLogInfo, isComplete, bytesDownloaded, startTime.ToUniversalTime().Ticks, endTime.ToUniversalTime().Ticks, ipAddress, serverName, status, statusDetail);
                this._SetSucessValues();
                return true;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return false;
        }

        /// <summary>
        /// Reports the version together with the application code stored at construction.
        /// </summary>
        public bool AppReport(string version)
        {
            try
            {
                bool reported = this.wasabi.AppReport(this.LI.AuthenticationID, this.myAppCode, version);
                this._SetSucessValues();
                return reported;
            }
            catch (SoapException ex)
            {
                this.HandleSoap(ex);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
            }
            return false;
        }

        /// <summary>
        /// A missing file fails with NOTFOUND. Files up to 8388608 bytes (8 MiB) inclusive go in
        /// one request, and larger files use the streaming path. For example, 8388608 bytes is a
        /// single chunk and 8388609 is streamed. The storage center, auth ID and app URL all come
        /// from LI.
        /// </summary>
        public string SendFile(string localFilepath, string remoteFilename, string parentID, string batchID, string encParams, bool isBatch, bool isBatchLast, bool overwrite, string tool, StatusHandler statusHandler)
        {
            FileInfo localFile = new FileInfo(localFilepath);
            if (!localFile.Exists)
            {
                this._SetErrorValues("NOTFOUND", "File " + localFilepath + " not found", null);
                return "ERROR";
            }
            return localFile.Length <= 8388608L ? this._SendFileSingleChunk(localFile, remoteFilename, parentID, batchID, encParams, isBatch, isBatchLast, overwrite, tool, this.LI.StorageCenterUrl, this.LI.AuthenticationID, this.LI.ApplicationUrl, statusHandler) : this._SendFileStreaming(localFile, remoteFilename, parentID, batchID, encParams, isBatch, isBatchLast, overwrite, tool, this.LI.StorageCenterUrl, this.LI.AuthenticationID, this.LI.ApplicationUrl, statusHandler);
        }

        /// <summary>
        /// Always uses the threaded uploader, whatever the size. The defaults are four threads, 8
        /// MiB parts and a 100 ms start pause. returnItemID is passed on to the uploader.
        /// </summary>
        public string SendFileThreaded(string localFilepath, string remoteFilename, string parentID, string batchID, string encParams, bool isBatch, bool isBatchLast, bool overwrite, string tool, StatusHandler statusHandler, int numberOfThreads = 4, int partSize = 8388608, int pauseInMS = 100, bool returnItemID = false)
        {
            FileInfo localFile = new FileInfo(localFilepath);
            if (!localFile.Exists)
            {
                this._SetErrorValues("NOTFOUND", "File " + localFilepath + " not found", null);
                return "ERROR";
            }
            return this._SendFileThreaded(localFile, remoteFilename, parentID, batchID, encParams, isBatch, isBatchLast, overwrite, tool, this.LI.StorageCenterUrl, this.LI.AuthenticationID, this.LI.ApplicationUrl, numberOfThreads, partSize, pauseInMS, statusHandler, returnItemID);
        }

        public string SendFileAnon(string localFilepath, string remoteFilename, string parentID, string batchID, string encParams, bool isBatch, bool isBatchLast, bool overwrite, string tool, string appUrl, StatusHandler statusHandler)
        {
            string authID;
            // The anonymous storage center URL and auth ID are fetched before the file check, and
            // are used instead of the login values. A failed fetch ends the upload with its error.
            string storageCenterUrl = this.GetStorageCenterUrlAndAuthID(out authID);
            // A failed fetch has already set the status fields, so the method only needs to
            // return.
            if (!this.Success)
                return "ERROR";
            FileInfo localFile = new FileInfo(localFilepath);
            if (!localFile.Exists)
            {
                this._SetErrorValues("NOTFOUND", "File " + localFilepath + " not found", null);
                return "ERROR";
            }
            // Small files go in one request as in SendFile. Larger ones take the resumable chunked
            // path, not the streaming path SendFile uses.
            return localFile.Length <= 8388608L ? this._SendFileSingleChunk(localFile, remoteFilename, parentID, batchID, encParams, isBatch, isBatchLast, overwrite, tool, storageCenterUrl, authID, appUrl, statusHandler) : this._SendFile(localFile, remoteFilename, parentID, batchID, encParams, isBatch, isBatchLast, overwrite, tool, storageCenterUrl, authID, appUrl, statusHandler);
        }

        /// <summary>
        /// Always uses the resumable chunked path, whatever the file size, with the storage center
        /// and auth ID from LI.
        /// </summary>
        public string SendFileJava(string localFilepath, string remoteFilename, string parentID, string batchID, string encParams, bool isBatch, bool isBatchLast, bool overwrite, string tool, StatusHandler statusHandler)
        {
            FileInfo localFile = new FileInfo(localFilepath);
            if (!localFile.Exists)
            {
                this._SetErrorValues("NOTFOUND", "File " + localFilepath + " not found", null);
                return "ERROR";
            }
            return this._SendFile(localFile, remoteFilename, parentID, batchID, encParams, isBatch, isBatchLast, overwrite, tool, this.LI.StorageCenterUrl, this.LI.AuthenticationID, this.LI.ApplicationUrl, statusHandler);
        }

        /// <summary>
        /// Opens the file, gets an upload ID and URL from PrepStreaming, then sends 8 MiB chunks in
        /// order while feeding each one into a running MD5. The last chunk carries the finish flag
        /// and the whole-file hash, and the server's reply to it is the method's result.
        /// </summary>
        private string _SendFileStreaming(FileInfo file, string remoteFilename, string parentID, string batchID, string encParams, bool isBatch, bool isBatchLast, bool overwrite, string tool, string SCUrl, string authID, string appUrl, StatusHandler statusHandler)
        {
            FileStream inputStream;
            try
            {
                inputStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("fileaccess", "Error opening file for upload", ex);
                return "ERROR - opening file";
            }
            // This try has only a finally, so an exception from PrepStreaming or a read leaves the
            // method once the stream is closed, with the status fields unchanged.
            try
            {
                string uploadURL;
                string uploadID = this.PrepStreaming(remoteFilename, SCUrl, appUrl, authID, tool, parentID, encParams, file.Length, overwrite, true, batchID, isBatch, isBatchLast, out uploadURL);
                if (uploadID.ToUpper().StartsWith("ERROR"))
                {
                    this._SetErrorValues("nouploadid", "Error getting upload ID (upload-streaming-1): " + uploadID, null);
                    return "ERROR";
                }
                byte[] buffer = new byte[8388608];
                long bytesLeft = inputStream.Length;
                int len = 0;
                MD5Managed md5Managed = new MD5Managed();
                md5Managed.Initialize();
                bool isLastChunk = false;
                // A single holder spans the whole upload, so progress counts bytes across all
                // chunks.
                WasabiWrapper.StatusHolder status = new WasabiWrapper.StatusHolder(bytesLeft, statusHandler);
                int chunkIndex = 0;
                // A zero-length file never enters the loop and ends at the fatal failure below.
                // SendFile sends such files through the single-chunk path instead.
                while (bytesLeft > 0L)
                {
                    // When fewer bytes than a full buffer remain, the buffer is reallocated to
                    // exactly the remainder, so the last send and its hash cover only file data.
                    // For example, 20 MiB is sent as 8, 8 and 4 MiB, with the 4 MiB chunk marked
                    // last. For 16 MiB, the second chunk matches the buffer length exactly and is
                    // marked last.
                    if (bytesLeft < buffer.Length)
                    {
                        buffer = new byte[(int)bytesLeft];
                        isLastChunk = true;
                    }
                    else if (bytesLeft == buffer.Length)
                        isLastChunk = true;
                    len = inputStream.Read(buffer, 0, buffer.Length);
                    bytesLeft -= len;
                    if (len > 0)
                    {
                        // The running hash is fed in file order, so HashFinal after the last chunk
                        // covers the whole file.
                        md5Managed.HashCore(buffer, 0, len);
                        if (!isLastChunk)
                        {
                            // Up to four attempts. Only the exact reply "true" counts as success.
                            // An exception is swallowed and counts as a failed attempt.
                            int attempts = 4;
                            string reply = "";
                            while (attempts > 0 && reply != "true")
                            {
                                try
                                {
                                    reply = this.StreamChunk(uploadURL, buffer, isLastChunk, null, status);
                                }
                                catch
                                {
                                }
                                --attempts;
                            }
                            if (reply != "true")
                            {
                                // chunkIndex counts chunks from zero and is used only for this
                                // message.
                                this._SetErrorValues("chunkfailed", "Chunk " + chunkIndex.ToString() + " of " + file.Name + " failed after 3 retries", null);
                                return "ERROR";
                            }
                        }
                        else
                        {
                            int attempts = 4;
                            // Starts as ERROR, so attempts that all throw end as a failure.
                            string reply = "ERROR";
                            // Finalized after the last chunk has been hashed and before any send,
                            // so every retry sends the same file hash.
                            string fileHash = MD5.BytesToHex(md5Managed.HashFinal());
                            // Runs at least once, and retries while the reply starts with ERROR or
                            // REJECTED in any case. Any other reply, such as an item ID, ends the
                            // loop as success.
                            do
                            {
                                try
                                {
                                    reply = this.StreamChunk(uploadURL, buffer, true, fileHash, status);
                                }
                                catch
                                {
                                }
                                --attempts;
                            }
                            while (attempts > 0 && (reply.ToUpper().StartsWith("ERROR") || reply.ToUpper().StartsWith("REJECTED")));
                            if (reply.ToUpper().StartsWith("ERROR") || reply.ToUpper().StartsWith("REJECTED"))
                            {
                                this._SetErrorValues("uploadfailure", "streaming-2 final failed with: " + reply, null);
                                return reply;
                            }
                            this._SetSucessValues();
                            return reply;
                        }
                    }
                    ++chunkIndex;
                }
                // Reached when the loop ends without sending a last chunk, as with an empty file.
                this._SetErrorValues("uploadfailure", "Fatal upload failure", null);
                return "ERROR";
            }
            finally
            {
                try
                {
                    // Closing errors are swallowed so they cannot replace the method's return
                    // value.
                    inputStream.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Resumable upload. It hashes the whole file from disk, gets an upload ID with upload and
        /// finish URLs, posts 3 MiB (3145728-byte) chunks by index with up to four attempts each,
        /// and then calls the finish URL. The finish reply is returned.
        /// </summary>
        private string _SendFile(FileInfo file, string remoteFilename, string parentID, string batchID, string encParams, bool isBatch, bool isBatchLast, bool overwrite, string tool, string SCUrl, string authID, string appUrl, StatusHandler statusHandler)
        {
            FileStream fileStream = null;
            long fileLength = 0;
            // The file is opened here only to read its length and check access, then closed in
            // finally before hashing and uploading.
            try
            {
                fileStream = file.OpenRead();
                fileLength = fileStream.Length;
            }
            catch
            {
                this._SetErrorValues("fileaccess", "Error opening file for upload", null);
                return "ERROR - opening file";
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
            string fileHash = MD5.GetStringFromFile(file.FullName);
            // An encParams value starting with "PrivateZone" makes GetUploadID ask the REST API
            // for the URLs instead of building them.
            bool useServerUrlComposition = encParams.StartsWith("PrivateZone");
            string uploadID = this.GetUploadID(remoteFilename, batchID, fileHash, fileLength, overwrite, tool, parentID, isBatch, isBatchLast, useServerUrlComposition, authID, SCUrl, appUrl, encParams, out string uploadUrl, out string finishUrl);
            if (uploadID.ToUpper().StartsWith("ERROR"))
            {
                this._SetErrorValues("nouploadid", "Error getting upload ID (upload-resumable-1): " + uploadID, null);
                return "ERROR";
            }
            byte[] buffer = new byte[3145728];
            int len = 0;
            try
            {
                fileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception ex)
            {
                this._SetErrorValues("fileaccess", "Error opening file for upload", ex);
                return "ERROR - opening file";
            }
            long bytesLeft;
            try
            {
                bytesLeft = fileStream.Length;
                // Reports 0 of the total before the first chunk, then the cumulative bytes after
                // each accepted chunk. A 7 MiB file reports 3, 6 and 7 MiB of 7.
                if (statusHandler != null)
                    statusHandler(0L, bytesLeft);
                // index counts from zero and goes into each chunk's URL, so the server receives
                // chunk positions even when sends are retried.
                for (int index = 0; bytesLeft > 0L; index++)
                {
                    if (bytesLeft < buffer.Length)
                        buffer = new byte[(int)bytesLeft];
                    len = fileStream.Read(buffer, 0, buffer.Length);
                    bytesLeft -= len;
                    if (len > 0)
                    {
                        int attempts = 4;
                        string reply;
                        // Up to four attempts per chunk. A swallowed exception leaves reply
                        // unchanged and counts as a failed attempt. Only "true" ends the loop
                        // early.
                        for (reply = ""; attempts > 0 && reply != "true"; --attempts)
                        {
                            try
                            {
                                reply = this.PostChunk(buffer, uploadID, index, uploadUrl);
                            }
                            catch
                            {
                            }
                        }
                        if (reply != "true")
                        {
                            this._SetErrorValues("chunkfailed", "Chunk " + index.ToString() + " of " + file.Name + " failed after 3 retries", null);
                            return "ERROR";
                        }
                        if (statusHandler != null)
                            statusHandler(file.Length - bytesLeft, file.Length);
                    }
                }
            }
            finally
            {
                fileStream.Close();
            }
            // The finish request's body is the result. Only a reply starting with ERROR, in any
            // case, is recorded as a failure, and it is returned either way.
            string result = WasabiWrapper.Get(finishUrl);
            if (result.ToUpper().StartsWith("ERROR"))
                this._SetErrorValues("uploadfailure", "resumable-3 failed with: " + result, null);
            else
                this._SetSucessValues();
            return result;
        }

        /// <summary>
        /// Gets an upload ID and the step-2 and step-3 URLs. In REST mode, "file/upload-resumable"
        /// returns all three in JSON. Otherwise, a GET of upload-resumable-1.aspx returns the ID as
        /// its body, and the other URLs are built around it.
        /// </summary>
        private string GetUploadID(string remoteFilename, string batchID, string fileHash, long fileLength, bool overwrite, string tool, string parentID, bool isBatch, bool isBatchLast, bool useServerUrlComposition, string authID, string SCUrl, string appUrl, string encParams, out string uploadUrl, out string finishUrl)
        {
            uploadUrl = "";
            finishUrl = "";
            string uploadID;
            if (useServerUrlComposition)
            {
                try
                {
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    dictionary.Add("authid", authID);
                    dictionary.Add("filename", remoteFilename);
                    dictionary.Add("batchid", batchID);
                    dictionary.Add("filesize", fileLength.ToString());
                    dictionary.Add("filehash", fileHash);
                    dictionary.Add("tool", tool);
                    dictionary.Add("overwrite", overwrite.ToString());
                    dictionary.Add("raw", "true");
                    dictionary.Add("isbatch", isBatch.ToString().ToLower());
                    dictionary.Add("isbatchlast", isBatchLast.ToString().ToLower());
                    dictionary.Add("pid", parentID);
                    JsonData data = this.CallRestApi("file", "upload-resumable", dictionary, false);
                    uploadID = data["uploadid"].ToString();
                    uploadUrl = data["uploadUrl"].ToString();
                    finishUrl = data["finishUrl"].ToString();
                }
                catch (Exception ex)
                {
                    // The "ERROR:" prefix lets the caller's StartsWith check detect a REST failure
                    // without an exception crossing this method.
                    uploadID = "ERROR:" + ex.ToString();
                }
            }
            else
            {
                // Only the file name is escaped. The other values go into the query string
                // unescaped, and an exception from Get leaves this method.
                uploadID = WasabiWrapper.Get(SCUrl + "upload-resumable-1.aspx?authid=" + authID + "&baseAppURL=" + appUrl + "&batchid=" + batchID + "&filename=" + Uri.EscapeDataString(remoteFilename) + "&filehash=" + fileHash + "&filesize=" + fileLength.ToString() + "&tool=" + tool);
                // The chunk URL lacks index and hash here. PostChunk appends them to each request.
                uploadUrl = SCUrl + "upload-resumable-2.aspx?authid=" + authID + "&uploadid=" + uploadID + "&raw=1&tool=" + tool;
                finishUrl = SCUrl + "upload-resumable-3.aspx?authid=" + authID + "&uploadid=" + uploadID + "&pid=" + parentID + "&batchid=" + batchID + "&isbatch=" + isBatch.ToString().ToLower() + "&isbatchlast=" + isBatchLast.ToString().ToLower() + "&overwrite=" + overwrite.ToString().ToLower() + "&sessionid=" + authID + "&uploadtool=" + tool + "&encparams=" + encParams;
            }
            return uploadID;
        }

        /// <summary>
        /// Appends the chunk index and the MD5 of that chunk's bytes, then POSTs the raw bytes. The
        /// reply text goes back to the retry loop.
        /// </summary>
        private string PostChunk(byte[] buf, string uploadID, int index, string uploadUrl)
        {
            return WasabiWrapper.Send(uploadUrl + "&index=" + index.ToString() + "&hash=" + MD5.GetString(buf), "application/octet-stream", buf, null);
        }

        /// <summary>
        /// Returns the upload ID and sets uploadURL. The local form GETs upload-streaming-1.aspx
        /// and builds the step-2 URL itself. The REST form asks "file/upload-stream" for a prep URL
        /// and an upload URL, then GETs the prep URL to obtain the ID.
        /// </summary>
        private string PrepStreaming(string remoteFilename, string SCUrl, string appUrl, string authID, string tool, string parentID, string encParams, long fileLength, bool overwrite, bool supportResume, string batchId, bool isBatch, bool isBatchLast, out string uploadURL)
        {
            bool useServerUrlComposition = encParams.StartsWith("PrivateZone");
            string prepUrl;
            if (!useServerUrlComposition)
            {
                prepUrl = SCUrl + "upload-streaming-1.aspx?authid=" + authID + "&baseAppURL=" + appUrl + "&filename=" + Uri.EscapeDataString(remoteFilename) + "&tool=" + tool + "&encparams=" + encParams + "&filesize=" + fileLength.ToString();
                uploadURL = "";
            }
            else
            {
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add("authid", authID);
                dictionary.Add("tool", tool);
                dictionary.Add("filename", remoteFilename);
                dictionary.Add("filesize", fileLength.ToString());
                dictionary.Add("pid", parentID);
                dictionary.Add("overwrite", overwrite.ToString().ToLower());
                // bool.ToString gives "True" or "False" here, while overwrite above is sent in
                // lower case.
                dictionary.Add("resume", supportResume.ToString());
                dictionary.Add("batchid", batchId);
                dictionary.Add("raw", "true");
                JsonData data = this.CallRestApi("file", "upload-stream", dictionary, false);
                prepUrl = data["prepUrl"].ToString();
                uploadURL = data["url"].ToString();
            }
            // The body of the prep response is the upload ID. The caller checks it for an ERROR
            // prefix.
            string uploadID = WasabiWrapper.Get(prepUrl);
            // An empty upload URL, whether from the local branch or from the REST reply, falls
            // back to the locally built step-2 URL that carries this upload ID.
            if (string.IsNullOrEmpty(uploadURL))
                uploadURL = SCUrl + "upload-streaming-2.aspx?authid=" + authID + "&baseAppURL=" + appUrl + "&filename=" + Uri.EscapeDataString(remoteFilename) + "&uploadid=" + uploadID + "&sessionid=" + authID + "&tool=" + tool + "&encparams=" + encParams + "&filesize=" + fileLength.ToString() + "&overwrite=" + overwrite.ToString().ToLower() + "&batchid=" + batchId + "&raw=1&isbatch=" + isBatch.ToString().ToLower() + "&isbatchlast=" + isBatchLast.ToString().ToLower() + "&pid=" + parentID;
            return uploadID;
        }

        /// <summary>
        /// Adds the chunk's own MD5, the finish flag on the last chunk only, and the whole-file
        /// hash when given. The authentication ID always comes from LI, not from the authID the
        /// upload was given.
        /// </summary>
        private string StreamChunk(string uploadURL, byte[] chunk, bool finish, string fileHash, WasabiWrapper.StatusHolder statusHolder)
        {
            string url = uploadURL + "&hash=" + MD5.GetString(chunk);
            if (finish)
                url = url + "&finish=" + finish.ToString().ToLower();
            if (!string.IsNullOrEmpty(fileHash))
                url = url + "&filehash=" + fileHash;
            return WasabiWrapper.Send(url + "&authid=" + this.LI.AuthenticationID, "application/octet-stream", chunk, statusHolder);
        }

        /// <summary>
        /// Opens the file in a using block before handing the path and settings to
        /// ThreadedFileUploader. A missing upload ID is recorded as nouploadid, and any other
        /// uploader exception as uploadfailure.
        /// </summary>
        private string _SendFileThreaded(FileInfo file, string remoteFilename, string parentID, string batchID, string encParams, bool isBatch, bool isBatchLast, bool overwrite, string tool, string SCUrl, string authID, string appUrl, int numberOfThreads, int partSize, int pauseInMS, StatusHandler statusHandler, bool returnItemID)
        {
            try
            {
                using (FileStream fileStream = file.OpenRead())
                {
                    ThreadedFileUploadRequest fileUploadRequest = new ThreadedFileUploadRequest()
                    {
                        AppUrl = appUrl,
                        AuthId = authID,
                        BatchId = batchID,
                        EncParams = encParams,
                        FileName = remoteFilename,
                        FilePath = file.FullName,
                        HttpTimeout = WasabiWrapper._httpTimeoutMs,
                        IsBatch = isBatch,
                        IsBatchLast = isBatchLast,
                        Overwrite = overwrite,
                        ParentId = parentID,
                        NumberOfThreads = numberOfThreads,
                        PartSize = partSize,
                        StorageCenterUrl = SCUrl,
                        Tool = tool,
                        StatusHandler = statusHandler,
                        useAppUrlComposition = encParams.StartsWith("PrivateZone")
                    };
                    ThreadStartPauseOption threadStartPauseOption = new ThreadStartPauseOption()
                    {
                        PauseInMS = pauseInMS
                    };
                    string reply;
                    try
                    {
                        reply = new ThreadedFileUploader(fileUploadRequest, threadStartPauseOption, false).Execute(returnItemID);
                    }
                    catch (UploadIdException ex)
                    {
                        this._SetErrorValues("nouploadid", "Error getting upload ID (upload-threaded-1): " + ex.Message, ex);
                        return "ERROR";
                    }
                    catch (Exception ex)
                    {
                        this._SetErrorValues("uploadfailure", "Fatal threaded upload failure", ex);
                        return "ERROR";
                    }
                    // A reply starting with ERROR or REJECTED, in any case, is a failure. Anything
                    // else is returned as the success value.
                    if (!reply.ToUpper().StartsWith("ERROR") && !reply.ToUpper().StartsWith("REJECTED"))
                    {
                        this._SetSucessValues();
                        return reply;
                    }
                    this._SetErrorValues("uploadfailure", "threaded-3 failed with: " + reply, null);
                    return reply;
                }
            }
            catch (Exception ex)
            {
                this._SetErrorValues("fileaccess", "Error opening file for upload", ex);
                return "ERROR - opening file";
            }
        }

        /// <summary>
        /// Reads the whole file into one buffer, checks that a single read filled it, and POSTs it
        /// with its MD5 in one request. Callers send only files up to 8 MiB here, so the int cast
        /// of the length holds.
        /// </summary>
        private string _SendFileSingleChunk(FileInfo file, string remoteFilename, string parentID, string batchID, string encParams, bool isBatch, bool isBatchLast, bool overwrite, string tool, string SCUrl, string authID, string appUrl, StatusHandler statusHandler)
        {
            bool useServerUrlComposition = encParams.StartsWith("PrivateZone");
            byte[] buffer = new byte[(int)file.Length];
            int bytesRead = 0;
            FileStream fileStream;
            try
            {
                fileStream = file.OpenRead();
            }
            catch (Exception ex)
            {
                this._SetErrorValues("fileaccess", "Error opening file for upload", ex);
                return "ERROR - opening file";
            }
            try
            {
                bytesRead = fileStream.Read(buffer, 0, buffer.Length);
            }
            finally
            {
                fileStream.Close();
            }
            // A read that returns fewer bytes than the file length, for example because the file
            // shrank, fails with READFAILED instead of sending a partial buffer.
            if (bytesRead != (int)file.Length)
            {
                this._SetErrorValues("READFAILED", "Error reading local file " + file.FullName, null);
                return "ERROR";
            }
            // Reports 0 of the total at once. Send then advances progress in 48 KiB steps.
            WasabiWrapper.StatusHolder status = new WasabiWrapper.StatusHolder(bytesRead, statusHandler);
            // In REST mode, "file/upload" returns the upload URL and the hash is appended to it.
            // Otherwise, the full URL is built here with only the file name escaped.
            string uriString = "";
            if (!useServerUrlComposition)
                uriString = SCUrl + "upload-singlechunk.aspx?authid=" + authID + "&baseAppURL=" + appUrl + "&raw=1&filehash=" + MD5.GetString(buffer) + "&tool=" + tool + "&batchid=" + batchID + "&filename=" + Uri.EscapeDataString(remoteFilename) + "&filesize=" + file.Length.ToString() + "&isbatchlast=" + isBatchLast.ToString().ToLower() + "&isbatch=" + isBatch.ToString().ToLower() + "&sessionid=" + authID + "&uploadtool=" + tool + "&pid=" + parentID + "&overwrite=" + overwrite.ToString().ToLower() + "&encparams=" + encParams;
            else
                uriString = this.CallRestApi("file", "upload", new Dictionary<string, string>()
        {
          {
            "authid",
            authID
          },
          {
            "raw",
            "true"
          },
          {
            "tool",
            tool
          },
          {
            "batchid",
            batchID
          },
          {
            "filename",
            remoteFilename
          },
          {
            "filesize",
            file.Length.ToString()
          },
          {
            "isbatchlast",
            isBatchLast.ToString().ToLower()
          },
          {
            "isbatch",
            isBatch.ToString().ToLower()
          },
          {
            "sessionid",
            authID
          },
          {
            "uploadtool",
            tool
          },
          {
            "pid",
            parentID
          },
          {
            "overwrite",
            overwrite.ToString().ToLower()
          }
        }, false).ToString() + "&filehash=" + MD5.GetString(buffer);
            // Only a reply starting with ERROR counts as a failure here. The reply is returned
            // either way.
            string reply = WasabiWrapper.Send(uriString, "application/octet-stream", buffer, status);
            if (reply.ToUpper().StartsWith("ERROR"))
                this._SetErrorValues("uploadfailure", "singlechunk failed with: " + reply, null);
            else
                this._SetSucessValues();
            return reply;
        }

        /// <summary>
        /// An exact, case-sensitive match against the header list, so "Password" would go in the
        /// query string.
        /// </summary>
        private static bool IsHeaderParameter(string paramName)
        {
            return WasabiWrapper.HeaderParameters.Contains(paramName);
        }

        private JsonData CallRestApi(string page, string operation, IDictionary<string, string> parameters, bool anon = false)
        {
            string url = string.Format("https://{0}.{1}/rest/{2}.aspx/?op={3}&fmt=json", this.mySubdomain, this.myTLD, page, operation);
            // Adds the login's authid unless anon is set, the caller already supplied one, or
            // there is no login.
            if (!anon && !parameters.ContainsKey("authid") && (this.LI != null && !string.IsNullOrEmpty(this.LI.AuthenticationID)))
                parameters.Add("authid", this.LI.AuthenticationID);
            // Loops over a copy of the keys because it removes entries as it goes. Every
            // non-header parameter is URL-encoded into the query string and taken out of the
            // caller's dictionary, so only header parameters remain.
            foreach (string paramName in new List<string>(parameters.Keys))
            {
                if (!WasabiWrapper.IsHeaderParameter(paramName))
                {
                    url = url + "&" + paramName + "=" + HttpUtility.UrlEncode(parameters[paramName]);
                    parameters.Remove(paramName);
                }
            }
            // No Timeout is set, so HttpWebRequest's default of 100 seconds applies here, not
            // HttpTimeoutMs.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            foreach (KeyValuePair<string, string> keyValuePair in parameters)
                httpWebRequest.Headers[keyValuePair.Key] = HttpUtility.UrlEncode(keyValuePair.Value);
            using (WebResponse response = httpWebRequest.GetResponse())
            {
                string body = "";
                using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                    body = streamReader.ReadToEnd();
                JsonData jsonData = JsonMapper.ToObject(body);
                if (bool.Parse(jsonData["error"].ToString()))
                    throw new Exception(jsonData["errorMessage"].ToString());
                return jsonData["value"];
            }
        }

        /// <summary>
        /// Calls "anon/requiresubdomain" and returns its requiresubdomain flag. Failure also
        /// returns false, so Success must be checked. The username goes as a header. anon is false,
        /// so an authid is added if there is a login.
        /// </summary>
        public bool IsSSOUser(string username)
        {
            try
            {
                JsonData jsonData = this.CallRestApi("anon", "requiresubdomain", new Dictionary<string, string>()
        {
          {
            "username",
            username
          }
        }, false);
                bool requiresSubdomain = bool.Parse(jsonData["requiresubdomain"].ToString());
                this._SetSucessValues();
                return requiresSubdomain;
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
                return false;
            }
        }

        /// <summary>
        /// Turns each JSON entry of the reply into an SSOInfo from its key and value fields.
        /// Entries that are not JSON objects are skipped. On failure, it returns an empty list.
        /// </summary>
        public IList<SSOInfo> GetSSOInfo(string subdomain)
        {
            try
            {
                JsonData jsonData = this.CallRestApi("anon", "getssoinfo", new Dictionary<string, string>()
        {
          {
            "subdomain",
            subdomain
          }
        }, false);
                List<SSOInfo> ssoInfoList = new List<SSOInfo>();
                foreach (object obj in jsonData)
                {
                    JsonData entry = obj as JsonData;
                    if (entry != null)
                        ssoInfoList.Add(new SSOInfo(entry["key"].ToString(), entry["value"].ToString()));
                }
                this._SetSucessValues();
                return ssoInfoList;
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
                return new List<SSOInfo>();
            }
        }

        /// <summary>
        /// REST form that needs no login. anon is true, so no authid is added, and username and
        /// password go as headers. The flags go in the query string as "True" or "False". Each
        /// entry maps AppCP and ApiCP onto the control-plane properties.
        /// </summary>
        public IList<AccountInfo> GetAccountsByEmail(string email, string password, bool employeeOnly = false, bool requireHomeFolders = false)
        {
            try
            {
                JsonData jsonData = this.CallRestApi("anon", "getsubdomainbyuser", new Dictionary<string, string>()
        {
          {
            "username",
            email
          },
          {
            "password",
            password
          },
          {
            "emponly",
            employeeOnly.ToString()
          },
          {
            "requireHomeFolders",
            requireHomeFolders.ToString()
          }
        }, true);
                List<AccountInfo> accountInfoList = new List<AccountInfo>();
                foreach (object obj in jsonData)
                {
                    JsonData entry = obj as JsonData;
                    if (entry != null)
                        accountInfoList.Add(new AccountInfo()
                        {
                            AccountID = entry["AccountID"].ToString(),
                            CompanyName = entry["CompanyName"].ToString(),
                            Subdomain = entry["Subdomain"].ToString(),
                            AppControlPlane = entry["AppCP"].ToString(),
                            APIControlPlane = entry["ApiCP"].ToString()
                        });
                }
                this._SetSucessValues();
                return accountInfoList;
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
                return new List<AccountInfo>();
            }
        }

        /// <summary>
        /// Lists the folder with ID "root".
        /// </summary>
        public IList<DirectoryEntry3> GetDirectoryContentsFromRoot(bool foldersOnly = false)
        {
            return this.GetDirectoryContents("root", foldersOnly);
        }

        /// <summary>
        /// Lists the folder with ID "vroot".
        /// </summary>
        public IList<DirectoryEntry3> GetDirectoryContentsFromVRoot(bool foldersOnly = false)
        {
            return this.GetDirectoryContents("vroot", foldersOnly);
        }

        /// <summary>
        /// Calls "folder/list". type=folder is added only when foldersOnly is set. Each element of
        /// the reply becomes a DirectoryEntry3. On failure, it returns an empty list.
        /// </summary>
        public IList<DirectoryEntry3> GetDirectoryContents(string parentId, bool foldersOnly = false)
        {
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("id", parentId);
                if (foldersOnly)
                    parameters.Add("type", "folder");
                JsonData jsonData = this.CallRestApi("folder", "list", parameters, false);
                List<DirectoryEntry3> directoryEntry3List = new List<DirectoryEntry3>();
                foreach (object obj in jsonData)
                {
                    directoryEntry3List.Add(new DirectoryEntry3(obj as JsonData));
                }
                this._SetSucessValues();
                return directoryEntry3List;
            }
            catch (Exception ex)
            {
                this._SetErrorValues("NON-WASABI", ex.ToString(), ex);
                return new List<DirectoryEntry3>();
            }
        }

        /// <summary>
        /// A plain GET with the process's default credentials and the shared HTTP timeout. It
        /// returns the body text, and an HttpWebRequest exception reaches the caller.
        /// </summary>
        private static string Get(string url)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
            httpWebRequest.Timeout = WasabiWrapper.HttpTimeoutMs;
            using (WebResponse response = httpWebRequest.GetResponse())
            {
                using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                    return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// POSTs the bytes in 49152-byte (48 KiB) slices and reports each slice to status, so
        /// progress moves during the write. 100000 bytes go as 49152, 49152 and 1696. An empty
        /// array takes one pass that writes and reports 0 bytes.
        /// </summary>
        private static string Send(string url, string contenttype, byte[] postBytes, WasabiWrapper.StatusHolder status = null)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Timeout = WasabiWrapper.HttpTimeoutMs;
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = contenttype;
            httpWebRequest.ContentLength = postBytes.Length;
            httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
            using (Stream requestStream = httpWebRequest.GetRequestStream())
            {
                int count = 49152;
                int length = postBytes.Length;
                int offset = 0;
                do
                {
                    if (count > length)
                        count = length;
                    requestStream.Write(postBytes, offset, count);
                    length -= count;
                    offset += count;
                    if (status != null)
                        status.Increment(count);
                }
                while (length > 0);
            }
            using (WebResponse response = httpWebRequest.GetResponse())
            {
                using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                    return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// The setter also overwrites the static default, so later parameterless-constructed
        /// instances inherit it. A configured client gets the new timeout at once.
        /// </summary>
        public int WasabiTimeoutMs
        {
            get
            {
                return this._wasabiTimeoutMs;
            }
            set
            {
                WasabiWrapper.defaultWasabiTimeoutMs = value;
                this._wasabiTimeoutMs = value;
                if (this.wasabi == null)
                    return;
                this.wasabi.Timeout = this._wasabiTimeoutMs;
            }
        }

        /// <summary>
        /// Static, so a change applies to every instance's later Get, Send and threaded uploads.
        /// </summary>
        public static int HttpTimeoutMs
        {
            get
            {
                return WasabiWrapper._httpTimeoutMs;
            }
            set
            {
                WasabiWrapper._httpTimeoutMs = value;
            }
        }

        /// <summary>
        /// Returns the application code up to its first dot: "abc.def.ghi" gives "abc", and a code
        /// without a dot is returned whole. A null or empty code gives null, and the caller then
        /// leaves the tool parameter out.
        /// </summary>
        private string GetToolFromAppCode()
        {
            string tool = null;
            if (!string.IsNullOrEmpty(this.myAppCode))
            {
                tool = this.myAppCode;
                if (tool.IndexOf('.') != -1)
                {
                    tool = tool.Substring(0, tool.IndexOf('.'));
                }
            }
            return tool;
        }

        /// <summary>
        /// Reads a code and message from a fault text shaped ***CODE**MESSAGE***. For example, "x
        /// ***E42**Bad thing*** y" gives code "E42" and message "Bad thing". Any other shape
        /// records NON-WASABI with the full exception text.
        /// </summary>
        private void HandleSoap(SoapException sex)
        {
            string code;
            string message;
            // True only when "***" occurs at least twice in the message.
            if (sex.Message.IndexOf("***") < sex.Message.LastIndexOf("***"))
            {
                string text = sex.Message;
                int start = text.IndexOf("***");
                int separator = text.IndexOf("**", start + 3);
                int end = text.IndexOf("***", separator + 2);
                // Guards the case where the "**" found is part of the closing marker. "***abc***"
                // finds no later "***", end is -1, and the fallback is used.
                if (start < separator && separator < end)
                {
                    code = text.Substring(start + 3, separator - (start + 3));
                    message = text.Substring(separator + 2, end - (separator + 2));
                }
                else
                {
                    code = "NON-WASABI";
                    message = sex.ToString();
                }
            }
            else
            {
                code = "NON-WASABI";
                message = sex.ToString();
            }
            this._SetErrorValues(code, message, sex);
        }

        /// <summary>
        /// Clears every error field so that values from an earlier failed call do not remain.
        /// </summary>
        private void _SetSucessValues()
        {
            this.Success = true;
            this.ErrorCode = "";
            this.ErrorMessage = "";
            this.InnerException = null;
        }

        /// <summary>
        /// The exception may be null when the failure comes from a reply value rather than an
        /// exception.
        /// </summary>
        private void _SetErrorValues(string code, string message, Exception exception)
        {
            this.Success = false;
            this.ErrorCode = code;
            this.ErrorMessage = message;
            this.InnerException = exception;
        }

        /// <summary>
        /// Receives the bytes done so far and the total for one upload.
        /// </summary>
        public delegate void StatusHandler(long bytesDone, long bytesTotal);

        /// <summary>
        /// Holds the running byte count for one upload across many Send calls. It reports to the
        /// callback on construction and after each increment.
        /// </summary>
        private class StatusHolder
        {
            private long BytesDone;
            private long BytesTotal;
            private WasabiWrapper.StatusHandler callback;

            /// <summary>
            /// Reports 0 of bytesTotal at once when a callback is given, so callers see the upload
            /// start before any bytes are sent.
            /// </summary>
            public StatusHolder(long bytesTotal, WasabiWrapper.StatusHandler statusHandler)
            {
                this.callback = statusHandler;
                this.BytesDone = 0L;
                this.BytesTotal = bytesTotal;
                if (this.callback == null)
                    return;
                this.callback(this.BytesDone, this.BytesTotal);
            }

            /// <summary>
            /// Adds the slice and reports the new total. Retried sends through the same holder add
            /// their bytes again.
            /// </summary>
            public void Increment(long chunkSize)
            {
                this.BytesDone += chunkSize;
                if (this.callback == null)
                    return;
                this.callback(this.BytesDone, this.BytesTotal);
            }
        }
    }
}
