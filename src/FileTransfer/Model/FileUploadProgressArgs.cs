/*
 * Carries the byte count of one uploaded part to progress handlers.
 */
using System;

namespace MeldaRix.Services.FileTransfer.Model
{
    public class FileUploadProgressArgs : EventArgs
    {
        public long BytesUploaded { get; set; }
    }
}
