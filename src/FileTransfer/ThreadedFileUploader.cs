/*
 * Uploads a local file to a storage server by splitting it into parts that worker threads from the
 * MultiThreader base upload in parallel. Execute first calls InitializeUpload, which gets an
 * upload id and sets _uploadURL and _finishURL. If the server offers to resume, the local hash of
 * the already-sent prefix is compared with the server's hash, and the upload either continues past
 * that offset or starts over. Execute then queues one FilePartUploader per part, starts the pool,
 * hashes the whole file, waits for the threads, and calls the finish URL with that hash. Progress
 * from every part is summed in OnUpdateProgressEvent under a lock and passed to the request's
 * StatusHandler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using MeldaRix.Services.FileTransfer.Model;
using MeldaRix.Services.Threading;
using MeldaRix.Services.Threading.Model;
using LitJson;

namespace MeldaRix.Services.FileTransfer
{
    public class ThreadedFileUploader : MultiThreader<string>
    {
        private readonly ThreadedFileUploadRequest _uploadRequest;
        private readonly ThreadStartPauseOption _pauseOption;
        /// <summary>
        /// Running total of bytes reported by all parts, including any resumed prefix; it is only
        /// changed inside the COUNTER_LOCK block.
        /// </summary>
        private long _bytesUploaded;
        private long _fileSize;
        /// <summary>
        /// Hex MD5 of the whole file, sent as the filehash parameter of the finish request.
        /// </summary>
        private string _fileHash;
        private string _uploadId;
        /// <summary>
        /// Both URLs are set by every InitializeUpload call, so a restart replaces them before any
        /// part is built from them.
        /// </summary>
        private string _uploadURL;
        private string _finishURL;

        /// <summary>
        /// _pauseOption stays null and is passed to StartInvokerPool as is.
        /// </summary>
        public ThreadedFileUploader(ThreadedFileUploadRequest uploadRequest, bool useServerURLComposition) 
            : this(uploadRequest, null, useServerURLComposition) {
        }

        public ThreadedFileUploader(ThreadedFileUploadRequest uploadRequest, ThreadStartPauseOption pauseOption, bool useServerURLComposition)
            : base(new MultiThreaderConfig { NumberOfThreads = uploadRequest.NumberOfThreads})
        {
            _uploadRequest = uploadRequest;
            _pauseOption = pauseOption;

            // Make sure we are using the # of connections we will use for multithreading or default .net is 2
            // See http://msdn.microsoft.com/en-us/library/system.net.servicepointmanager.defaultconnectionlimit.aspx
            ServicePointManager.DefaultConnectionLimit = uploadRequest.NumberOfThreads;

            // fix for performance issue
            ServicePointManager.Expect100Continue = false;
        }

        public string Execute()
        {
            // Returns the finish request's raw response body.
            return Execute(false);
        }

        public string Execute(bool returnItemID)
        {

            // The size is read once here and used for splitting the file into parts, for the
            // filesize parameter and as the progress total.
            var fInfo = new System.IO.FileInfo(_uploadRequest.FilePath);
            _fileSize = fInfo.Length;

            // Initialize this transfer..get the uploadId, and check and see if we should do a resumable upload
            var response = InitializeUpload();
            var uploadId = response.UploadId;

            long offset = 0;
            var index = 0;

            if (response.ResumableUpload)
            {
                // calculate the hash
                var hash = CalculateHash(response.FileOffset);

                // check and see if the hash matches, if not, then initialize again but this time they want to skip resume
                if (hash != response.FileHash)
                {
                    // When the hashes differ, offset and index stay 0, so the whole file is sent
                    // again under the new upload id and the second response's resume fields are
                    // not used.
                    response = InitializeUpload(true);
                    uploadId = response.UploadId;
                }
                else
                {
                    offset = response.FileOffset;
                    // Part numbering continues after the last part the server holds, and upload
                    // starts at the byte where that part ended.
                    index = response.Index + 1;
                    // Reports the resumed bytes as already uploaded so the progress total starts
                    // at the offset.
                    OnUpdateProgressEvent(this, new FileUploadProgressArgs {BytesUploaded = response.FileOffset});
                }
            }

            // chunk size returned from UploadConfig is in bytes - the description is misleading
            var localPartSize = _uploadRequest.PartSize;
            // Parts needed for the bytes that remain; for example, 10,000,000 bytes at offset 0
            // with 3,000,000-byte parts gives ceil(3.33) = 4.
            long partCount = (int) Math.Ceiling((_fileSize - offset)/(double) localPartSize);

            // An empty file queues no parts, but the finish request is still sent with the file's
            // hash.
            if (_fileSize == 0)
            {
                partCount = 0;
            }

            // If the PartCount is less than the maximum threads, just need to use 
            if ((partCount > 1) && (partCount < _uploadRequest.NumberOfThreads))
            {
                // Spreads the file over every thread: 4 parts with 5 threads becomes 5 parts of
                // ceil(10,000,000 / 5) = 2,000,000 bytes. A single part is never split.
                partCount = _uploadRequest.NumberOfThreads;
                localPartSize = (int)Math.Ceiling((_fileSize - offset) / (double)_uploadRequest.NumberOfThreads);
            }

            try
            {
                Debug.WriteLine("Queueing file parts to process.");
                for (long i = 0; i <= (partCount - 1); i++)
                {
                    var uploadInfo = new UploadInfo
                                         {
                                             AuthId = _uploadRequest.AuthId,
                                             HttpTimeout = _uploadRequest.HttpTimeout,
                                             StorageCenterUrl = _uploadRequest.StorageCenterUrl,
                                             Tool = _uploadRequest.Tool,
                                             UploadId = uploadId
                                         };

                    // Each part gets its own index, start offset and size; with 2,000,000-byte
                    // parts the third part (index 2 on a fresh upload) starts at 4,000,000.
                    var filePartUploader = new FilePartUploader(this, _uploadRequest.FilePath, index, offset, localPartSize, "",
                                                                uploadInfo, _uploadURL);
                    // Subscribes so that every part's progress reports go into the shared total.
                    filePartUploader.UpdateProgress += OnUpdateProgressEvent;

                    // When using the ThreadedFileUploader it will queue up each part uploader to it's threads
                    EnqueueThreadQueueItem(filePartUploader);

                    //SH2-3351 - All file parts should be updated before thread invokers are allocated and given a file part to run
                    index++;
                    offset += localPartSize;

                }

                Debug.WriteLine(String.Format("Starting threads to execute the {0} file parts in the queue.",
                                              GetThreadQueueCount()));
                // Threads start only after the loop, so every part is already in the queue with
                // its final index and offset.
                StartInvokerPool(this, _pauseOption);

                // calculate file hash
                _fileHash = MD5.GetStringFromFile(fInfo.FullName);

                // The file hash has already been computed while the parts upload; this step blocks
                // until every thread ends.
                Debug.WriteLine("Waiting for threads to complete.");
                // Wait for all the file parts to be uploaded in all the threads
                WaitTillAllThreadsComplete();
            }
            catch (Exception ex)
            {
                // An exception while queuing, starting, hashing or waiting stops the workers, and
                // Execute returns an error string instead of throwing; no finish request is sent.
                Debug.WriteLine(String.Format("Exception while upload the file parts. ({0})", ex));
                Shutdown();
                return "ERROR - Exception while upload the file parts.";
            }

            // If no thread had a failed file part, then finish the upload
            var url = _finishURL + "&filehash=" + _fileHash + (returnItemID ? "&fmt=json" : "");
            // With returnItemID the finish request adds fmt=json so that the reply can be parsed
            // below.
            var result = Get(url);

            if (returnItemID)
            {
                // The reply is an envelope with error, errorMessage and value members; the item id
                // is taken from the first element of value.
                var data = JsonMapper.ToObject(result);
                var hasErrors = bool.Parse(data["error"].ToString());
                if (hasErrors)
                {
                    return "ERROR - " + data["errorMessage"];
                }
                
                return data["value"][0]["id"].ToString();

            }
            return result;

        }

        /// <summary>
        /// Returns the hex MD5 of the first count bytes of the file. For example, count 150,000
        /// reads 65,536, 65,536 and then 18,928 bytes. If the file is shorter, hashing stops at its
        /// end; with count 0 the buffer is empty, the read returns 0, and the result is the hash of
        /// empty input.
        /// </summary>
        private string CalculateHash(long count)
        {
            // calculate the hash
            var fileHash = new MD5Managed();

            // we call initialize before calculating the hash
            fileHash.Initialize();

            var f = new FileStream(_uploadRequest.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                // loop and read the file 64K+ bytes at a time (65536+) and to get the file hash for what we already have uploaded
                while (true)
                {
                    var buffer = new byte[65536];
                    // Shrinks the last buffer so that no bytes past count are hashed.
                    if (count < buffer.Length)
                        buffer = new byte[count];

                    var bytesRead = f.Read(buffer, 0, buffer.Length);

                    if (bytesRead > 0)
                        fileHash.HashCore(buffer, 0, bytesRead);
                    else
                        break;

                    count -= bytesRead;
                    if (count <= 0) break;
                }
            }
            finally
            {
                if (f != null) f.Dispose();
            }

            return MD5.BytesToHex(fileHash.HashFinal());

        }

        /// <summary>
        /// Runs on worker threads at the same time. The lock makes the add atomic, and the captured
        /// total is what the handler receives. StatusHandler is called outside the lock, so calls
        /// can overlap and can arrive out of order. args must be a FileUploadProgressArgs, or the
        /// cast throws.
        /// </summary>
        private void OnUpdateProgressEvent(object sender, EventArgs args)
        {
            
            var progressArgs = (FileUploadProgressArgs)args;
            long bytesUploaded;
            lock (COUNTER_LOCK)
            {
                bytesUploaded = _bytesUploaded += progressArgs.BytesUploaded;
            }

            if (_uploadRequest.StatusHandler != null)
            {
                _uploadRequest.StatusHandler(bytesUploaded, _fileSize);
            }
        }

        /// <summary>
        /// Starts or restarts an upload in one of two modes. In the app-URL mode the server's REST
        /// API returns the upload and finish URLs; otherwise all three storage-center pages are
        /// addressed by URLs built here.
        /// </summary>
        private InitializeUploadResponse InitializeUpload(bool skipResumeCheck = false)
        {

            // for UCS we use a different url composition
            if (_uploadRequest.useAppUrlComposition)
            {
                // generate parameters
                var parameters = new Dictionary<string, string>();
                parameters.Add("authid", _uploadRequest.AuthId);
                parameters.Add("batchid", _uploadRequest.BatchId);
                parameters.Add("filename", _uploadRequest.FileName);
                parameters.Add("filesize", _fileSize.ToString());
                parameters.Add("tool", _uploadRequest.Tool);
                parameters.Add("threads", _uploadRequest.NumberOfThreads.ToString());
                // Sends "true" or "false" in lower case; true asks the server to ignore any
                // partial upload.
                parameters.Add("startOver", skipResumeCheck.ToString().ToLower());
                parameters.Add("pid", _uploadRequest.ParentId);
                parameters.Add("overwrite", _uploadRequest.Overwrite.ToString());
                parameters.Add("raw", "1");
                parameters.Add("respformat", "none");

                // call the REST method to initialize the upload
                var data = CallRestApi(_uploadRequest.AppUrl, "file", "upload-threaded", parameters);
                // get the upload id
                var response = new InitializeUploadResponse(data["uploadid"].ToString())
                                   {
                                       FileHash = data["resumeFileHash"].ToString(),
                                       FileOffset = long.Parse(data["resumeFileSize"].ToString()),
                                       Index = int.Parse(data["resumeIndex"].ToString()),
                                       ResumableUpload = bool.Parse(data["canResume"].ToString())
                                   };

                // In this mode the part and finish URLs come from the server as given.
                _uploadURL = data["uploadurl"].ToString();
                _finishURL = data["finishurl"].ToString();

                return response;
            }
            else
            {

                // Only the file name is URL-escaped here; every other value is inserted as it is.
                var initializeUploadUrl = String.Format(
                    "{0}upload-threaded-1.aspx?authid={1}&baseAppURL={2}&batchid={3}&filename={4}&filesize={5}&tool={6}&t={7}&skipResumeCheck={8}&encparams={9}",
                    _uploadRequest.StorageCenterUrl, _uploadRequest.AuthId, _uploadRequest.AppUrl,
                    _uploadRequest.BatchId, Uri.EscapeDataString(_uploadRequest.FileName), _fileSize,
                    _uploadRequest.Tool, _uploadRequest.NumberOfThreads, skipResumeCheck,
                    _uploadRequest.EncParams);

                var response = InitializeUploadResponse.FromString(Get(initializeUploadUrl));

                // The server reports failure through an upload id starting with "ERROR", compared
                // regardless of case.
                if (response.UploadId.ToUpper().StartsWith("ERROR"))
                {
                    throw new UploadIdException(response.UploadId);
                }

                _uploadURL = string.Format("{0}upload-threaded-2.aspx?authid={1}&uploadid={2}&raw=1&tool={3}",
                                           _uploadRequest.StorageCenterUrl, _uploadRequest.AuthId, response.UploadId,
                                           _uploadRequest.Tool);
                _finishURL = _uploadRequest.StorageCenterUrl + "upload-threaded-3.aspx?authid=" + _uploadRequest.AuthId + "&uploadid=" +
                                 response.UploadId + "&pid=" + _uploadRequest.ParentId + "&batchid=" + _uploadRequest.BatchId + "&isbatch=" +
                                 _uploadRequest.IsBatch.ToString().ToLower() + "&isbatchlast=" + _uploadRequest.IsBatchLast.ToString().ToLower() +
                                 "&overwrite=" + _uploadRequest.Overwrite.ToString().ToLower()
                                 + "&sessionid=" + _uploadRequest.AuthId
                                 + "&tool=" + _uploadRequest.Tool
                                 + "&encparams=" + _uploadRequest.EncParams;
                return response;
            }
        }

        /// <summary>
        /// Performs a GET with the process's default credentials and the request's timeout and
        /// returns the whole body as a string. GetResponse throws a WebException for failed
        /// requests, and the finally block closes the response on every path.
        /// </summary>
        private string Get(string url)
        {
            // create a request
            var request = (HttpWebRequest)WebRequest.Create(url);
            // return the default credentials
            request.Credentials = CredentialCache.DefaultCredentials;
            // set the timeout
            request.Timeout = _uploadRequest.HttpTimeout;

            // get the response
            var response = (HttpWebResponse)request.GetResponse();
            try
            {
                // open the content stream
                var stream = response.GetResponseStream();
                if (stream == null)
                {
                    throw new NullReferenceException("The call to GetResponseStream returned a null Stream!");
                }
                var streamReader = new StreamReader(stream);

                // read everything from the start initialize whole stream

                var data = streamReader.ReadToEnd();

                // close the response
                response.Close();

                return data;
            }
            finally
            {
                if (response != null) response.Close();
            }
        }

        /// <summary>
        /// Builds "{appUrl}/rest/{page}.aspx/?op={operation}&amp;fmt=json" and then one
        /// "&amp;key=value" for each parameter, escaping values but not keys. A null value becomes
        /// an empty string. It returns the envelope's value member, or throws with errorMessage
        /// when error is true.
        /// </summary>
        private JsonData CallRestApi(string appUrl, string page, string operation, IDictionary<string, string> parameters)
        {
            var url = string.Format("{0}/rest/{1}.aspx/?op={2}&fmt=json", appUrl, page, operation);
            foreach (var param in parameters)
            {
                url = url + "&" + param.Key + "=" + (param.Value == null ? "" : Uri.EscapeDataString(param.Value));
            }

            var request = WebRequest.Create(url);
            var response = request.GetResponse();
            var data = "";

            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                data = reader.ReadToEnd();
            }
            var result = JsonMapper.ToObject(data);

            var hasError = bool.Parse(result["error"].ToString());
            if (hasError) {
                throw new Exception(result["errorMessage"].ToString());
            }
            return result["value"];
        }
    }
}
