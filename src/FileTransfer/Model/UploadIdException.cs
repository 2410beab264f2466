/*
 * An exception that carries only a message and adds nothing to Exception.
 */
using System;

namespace MeldaRix.Services.FileTransfer.Model
{
    public class UploadIdException : Exception
    {
        public UploadIdException(string message) : base(message)
        {
        }
    }
}
