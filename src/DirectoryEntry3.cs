using System;
using LitJson;

namespace MeldaRix.Services
{
    /// <summary>
    /// One item of the REST folder/list reply. A missing or mistyped member leaves its field at
    /// the default.
    /// </summary>
    public class DirectoryEntry3
    {
        public string Type;
        public string ID;
        public string ParentID;
        public string Name;
        public string FileName;
        public string Hash;
        public long SizeBytes;
        public int FileCount;
        public DateTime? UploadedDate;

        public DirectoryEntry3(JsonData json)
        {
            var obj = new JsonObject(json);
            Type = obj.Get("Type");
            ID = obj.Get("ID");
            ParentID = obj.Get("ParentID");
            Name = obj.Get("Name");
            FileName = obj.Get("FileName");
            Hash = obj.Get("Hash");
            SizeBytes = obj.GetLong("SizeBytes") ?? 0;
            FileCount = obj.GetInt("FileCount") ?? 0;
            UploadedDate = obj.GetDate("UploadedDate");
        }
    }
}
