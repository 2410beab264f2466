using System;
using System.IO;
using MeldaRix.Libraries.RemoteStorage;
using MeldaRix.Services.FileTransfer.Model;
using MeldaRix.Services.Threading;

namespace MeldaRix.Services.FileTransfer
{
    /// <summary>
    /// One queued part of a threaded upload: reads its bytes from the file and posts them to the
    /// upload URL with its index and MD5. A reply other than "true" fails the item.
    /// </summary>
    public class FilePartUploader : IThreadQueueItem
    {
        #region Accessors

        private readonly IMultiThreader _multiThreader;
        private readonly string _filePath;
        private readonly int _index;
        private readonly long _offset;
        private readonly int _partSize;
        private readonly string _partHash;
        private readonly UploadInfo _uploadInfo;
        private readonly string _uploadUrl;

        public event EventHandler UpdateProgress;

        #endregion

        #region Constructors

        /// <summary>
        /// An empty partHash means the hash is taken from the bytes read in Execute.
        /// </summary>
        public FilePartUploader(IMultiThreader multiThreader, string filePath, int index, long offset, int partSize,
                                string partHash, UploadInfo uploadInfo, string uploadUrl)
        {
            _multiThreader = multiThreader;
            _filePath = filePath;
            _index = index;
            _offset = offset;
            _partSize = partSize;
            _partHash = partHash;
            _uploadInfo = uploadInfo;
            _uploadUrl = uploadUrl;
        }

        #endregion

        #region IThreadQueueItem Methods

        public void Execute()
        {
            var bytes = ReadPart();
            var hash = string.IsNullOrEmpty(_partHash) ? MD5.GetString(bytes) : _partHash;

            var result = Http.Send(_uploadUrl + "&index=" + _index + "&hash=" + hash, "application/octet-stream", _uploadInfo.HttpTimeout, bytes);
            if (result != "true")
            {
                throw new Exception(string.Format("Upload of part {0} failed, the server answered: {1}", _index, result));
            }

            if (UpdateProgress != null)
            {
                UpdateProgress(this, new FileUploadProgressArgs { BytesUploaded = bytes.Length });
            }
        }

        public void Dispose()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// The last part of the file may be shorter than the part size.
        /// </summary>
        private byte[] ReadPart()
        {
            using (var stream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var length = (int)Math.Max(0, Math.Min(_partSize, stream.Length - _offset));
                var bytes = new byte[length];

                stream.Seek(_offset, SeekOrigin.Begin);
                var read = 0;
                while (read < length)
                {
                    var count = stream.Read(bytes, read, length - read);
                    if (count <= 0)
                        throw new EndOfStreamException(string.Format("Part {0} ended early.", _index));
                    read += count;
                }
                return bytes;
            }
        }

        #endregion
    }
}
