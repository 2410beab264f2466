/*
 * Gathers the settings of one threaded upload in plain settable properties; nothing here checks,
 * defaults or fills in any of them.
 */
namespace MeldaRix.Services.FileTransfer.Model
{
    public class ThreadedFileUploadRequest
    {
        #region Accessors

        public string AppUrl { get; set; }
        public string AuthId { get; set; }
        public string BatchId { get; set; }
        public string EncParams { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public int HttpTimeout { get; set; }
        public bool IsBatch { get; set; }
        public bool IsBatchLast { get; set; }
        public bool Overwrite { get; set; }
        public string ParentId { get; set; }
        public int NumberOfThreads { get; set; }
        public int PartSize { get; set; }
        public string StorageCenterUrl { get; set; }
        public string Tool { get; set; }
        /// <summary>
        /// This is the StatusHandler delegate nested in WasabiWrapper, not the Http.StatusHandler
        /// delegate.
        /// </summary>
        public WasabiWrapper.StatusHandler StatusHandler { get; set; }
        /// <summary>
        /// Its name starts in lowercase, unlike the other properties, so callers must spell it this
        /// way.
        /// </summary>
        public bool useAppUrlComposition { get; set; }

        #endregion
    }
}
