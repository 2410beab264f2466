using LitJson;

namespace MeldaRix.Services.FileTransfer.Model
{
    public class InitializeUploadResponse
    {
        #region Accessors

        public string UploadId { get; private set; }
        public string FileHash { get; set; }
        public long FileOffset { get; set; }
        public int Index { get; set; }
        public bool ResumableUpload { get; set; }

        #endregion

        #region Constructors

        public InitializeUploadResponse(string uploadId)
        {
            UploadId = uploadId;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the body of upload-threaded-1.aspx: a JSON object with the members of the REST
        /// upload-threaded reply, or any other text taken whole as the upload id (an "ERROR - ..."
        /// reply included).
        /// </summary>
        public static InitializeUploadResponse FromString(string body)
        {
            if (!body.TrimStart().StartsWith("{"))
                return new InitializeUploadResponse(body);

            var data = JsonMapper.ToObject(body);
            return new InitializeUploadResponse(data["uploadid"].ToString())
                       {
                           FileHash = data["resumeFileHash"].ToString(),
                           FileOffset = long.Parse(data["resumeFileSize"].ToString()),
                           Index = int.Parse(data["resumeIndex"].ToString()),
                           ResumableUpload = bool.Parse(data["canResume"].ToString())
                       };
        }

        #endregion
    }
}
