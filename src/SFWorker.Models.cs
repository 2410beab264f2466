/*
 * Converts web-service result objects from WasabiWS into local model classes by copying each field
 * one by one. OpenFileInformation builds on DirectoryEntry: its constructor copies the single Item
 * and the Children array through DirectoryEntry, then attaches a FolderPermissions. Each CopyArray
 * helper turns a service array into a local array, keeping the element order. SSOInfo is built
 * from plain strings rather than a service object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MeldaRix.Services
{
    public class OpenFileInformation
    {
        public bool IsFolder;
        public DirectoryEntry Item;
        public string MagellanToken;
        public string PrepXml;
        public string DownloadLogInfo;
        public DirectoryEntry[] Children;
        public FolderPermissions Permissions;

        public OpenFileInformation() { }
        public OpenFileInformation(WasabiWS.OpenFileInformation ofi)
        {
            IsFolder = ofi.IsFolder;
            // ofi.Item must not be null, because the DirectoryEntry constructor reads its fields
            // directly.
            Item = new DirectoryEntry(ofi.Item);
            MagellanToken = ofi.MagellanToken;
            PrepXml = ofi.PrepXml;
            DownloadLogInfo = ofi.DownloadLogInfo;
            // A null Children array stays null, and an empty one becomes an empty array.
            Children = DirectoryEntry.CopyArray(ofi.Children);
            // The permissions are built from 0 here. When the two-argument constructor is used,
            // this body runs first and its value is then replaced.
            Permissions = new FolderPermissions(0);
        }
        /// <summary>
        /// The chained this(ofi) call runs before this body, so Permissions is set twice and ends
        /// up holding folderPermissions.
        /// </summary>
        public OpenFileInformation(WasabiWS.OpenFileInformation ofi, int folderPermissions) : this(ofi)
        {
            Permissions = new FolderPermissions(folderPermissions);
        }
    }

    public class DirectoryEntry
    {
        public string Type;
        public string ID;
        public string ParentID;
        public string RelPath;
        public string FileName;
        public string Name;
        public long SizeBytes;
        public long UploadedDateUtcTicks;
        public string InternalFilePath;
        public string Hash;

        public DirectoryEntry(WasabiWS.DirectoryEntry de)
        {
            Type = de.Type;
            ID = de.ID;
            ParentID = de.ParentID;
            RelPath = de.RelPath;
            FileName = de.FileName;
            Name = de.Name;
            SizeBytes = de.SizeBytes;
            UploadedDateUtcTicks = de.UploadedDateUtcTicks;
            InternalFilePath = de.InternalFilePath;
            Hash = de.Hash;
        }

        public DirectoryEntry() { }

        /// <summary>
        /// Returns null for null input rather than an empty array. The source elements are read
        /// directly, so a null element inside the array would fail.
        /// </summary>
        public static DirectoryEntry[] CopyArray(WasabiWS.DirectoryEntry[] input)
        {
            if (input == null)
                return null;

            var entries = new List<DirectoryEntry>();
            foreach (WasabiWS.DirectoryEntry de in input)
            {
                entries.Add(new DirectoryEntry(de));
            }
            return entries.ToArray();
        }
    }
    /// <summary>
    /// Holds the same fields as DirectoryEntry plus FileCount and ProgenyEditDateUtcTicks. It does
    /// not derive from DirectoryEntry, so the two classes share no conversion code.
    /// </summary>
    public class DirectoryEntry2
    {
        public string Type;
        public string ID;
        public string ParentID;
        public string RelPath;
        public string FileName;
        public string Name;
        public long SizeBytes;
        public long UploadedDateUtcTicks;
        public string InternalFilePath;
        public string Hash;
        public int FileCount;
        public long ProgenyEditDateUtcTicks;

        public DirectoryEntry2(WasabiWS.DirectoryEntry2 de)
        {
            Type = de.Type;
            ID = de.ID;
            ParentID = de.ParentID;
            RelPath = de.RelPath;
            FileName = de.FileName;
            Name = de.Name;
            SizeBytes = de.SizeBytes;
            UploadedDateUtcTicks = de.UploadedDateUtcTicks;
            InternalFilePath = de.InternalFilePath;
            Hash = de.Hash;
            FileCount = de.FileCount;
            ProgenyEditDateUtcTicks = de.ProgenyEditDateUtcTicks;
        }

        public DirectoryEntry2() { }

        /// <summary>
        /// Follows the same contract as DirectoryEntry.CopyArray: null input returns null and the
        /// element order is kept.
        /// </summary>
        public static DirectoryEntry2[] CopyArray(WasabiWS.DirectoryEntry2[] input)
        {
            if (input == null)
                return null;

            var entries = new List<DirectoryEntry2>();
            foreach (WasabiWS.DirectoryEntry2 de in input)
            {
                entries.Add(new DirectoryEntry2(de));
            }
            return entries.ToArray();
        }
    }

    public class AccountInfo
    {
        public string AccountID;
        public string CompanyName;
        public string Subdomain;
        public string AppControlPlane;
        public string APIControlPlane;
        public AccountInfo(WasabiWS.AccountInfo ai)
        {
            AccountID = ai.AccountID;
            CompanyName = ai.CompanyName;
            Subdomain = ai.Subdomain;
            // The two control-plane fields are not read from the source and start as empty
            // strings. The parameterless constructor leaves them null instead.
            AppControlPlane = "";
            APIControlPlane = ""; 
        }

        public AccountInfo() { }

        /// <summary>
        /// Null input returns null, and each account is converted in the same order.
        /// </summary>
        public static AccountInfo[] CopyArray(WasabiWS.AccountInfo[] input)
        {
            if (input == null)
                return null;

            var accounts = new List<AccountInfo>();
            foreach (WasabiWS.AccountInfo account in input)
            {
                accounts.Add(new AccountInfo(account));
            }
            return accounts.ToArray();
        }
    }

    public class SSOInfo
    {
        public string SSOMethod { get; private set; }
        public IDictionary<string, string> Properties { get; private set; }

        /// <summary>
        /// The serialized string is not parsed. It is stored whole under the single "url" key, so
        /// Properties starts with exactly one entry.
        /// </summary>
        public SSOInfo(string ssoMethod, string serializedProperties)
        {
            SSOMethod = ssoMethod;
            Properties = new Dictionary<string, string>();
            Properties.Add("url", serializedProperties);
        }
    }
}
