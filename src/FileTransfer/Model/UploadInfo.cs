/*
 * Shares one upload's values among its part uploaders; FilePartUploader reads only HttpTimeout,
 * which it passes to Http.Send.
 */
namespace MeldaRix.Services.FileTransfer.Model
{
    public class UploadInfo
    {
        #region Accessors

        public string AuthId { get; set; }
        public int HttpTimeout { get; set; }
        public string StorageCenterUrl { get; set; }
        public string Tool { get; set; }
        public string UploadId { get; set; }

        #endregion
    }
}
