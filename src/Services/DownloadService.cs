using Downloader.Business.Contract.Enums;
using Downloader.Business.Contract.Events;
using GarlaRel.Helper;
using GarlaRel.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace GarlaRel.Services
{
    /// <summary>
    /// Downloads one file over HTTP with HttpWebRequest on a worker thread. A file already in the
    /// folder is continued with a Range request from its length, so no side file is kept. Events
    /// are raised on the worker thread.
    /// </summary>
    public class DownloadService : IDownloadService
    {
        private const int BufferSize = 64 * 1024;
        private const int TimeoutMilliseconds = 30000;      // connect and each read
        /// <summary>
        /// Progress is reported at most every half second, plus once after the read loop ends.
        /// </summary>
        private const long ProgressIntervalMilliseconds = 500;

        private readonly object stateLock = new object();
        private DownloadState state = DownloadState.Initialized;
        /// <summary>
        /// Read by the worker thread outside the lock, in the read loop and when choosing the end
        /// state.
        /// </summary>
        private volatile bool stopRequested = false;
        /// <summary>
        /// Set by the worker once it has built the request, so Stop can abort it; null before that
        /// and after the download ends.
        /// </summary>
        private HttpWebRequest currentRequest;

        public DownloadState State
        {
            get { return state; }
        }

        public event DownloadDelegates.DownloadStartedHandler DownloadStartedEvent;

        public event DownloadDelegates.DownloadCompletedHandler DownloadCompletedEvent;

        public event DownloadDelegates.DownloadStoppedHandler DownloadStoppedEvent;

        public event DownloadDelegates.DownloadCancelledHandler DownloadCancelledEvent;

        public event DownloadProgressHandler DownloadProgressEvent;

        /// <summary>
        /// Starts downloading uri into path. Ignored while a download is running.
        /// </summary>
        public void Start(string path, Uri uri)
        {
            lock (stateLock)
            {
                // A second Start while running does nothing; after any end state, Start begins a
                // fresh worker.
                if (state == DownloadState.Running)
                {
                    return;
                }
                state = DownloadState.Running;
                stopRequested = false;
                currentRequest = null;
            }

            Thread worker = new Thread(() => Download(path, uri));
            // A background thread does not keep the process alive when the program exits.
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Stops a running download; DownloadStoppedEvent follows once the file is closed.
        /// </summary>
        public void Stop()
        {
            HttpWebRequest request;
            lock (stateLock)
            {
                if (state != DownloadState.Running)
                {
                    return;
                }
                // The flag is set under the same lock as the worker publishes currentRequest. A
                // stop that comes before the request is published is caught by the worker's own
                // check after publishing.
                stopRequested = true;
                request = currentRequest;
            }

            // Aborting ends a pending connect or read at once.
            if (request != null)
            {
                request.Abort();
            }
        }

        private void Download(string folder, Uri uri)
        {
            Raise(() => DownloadStartedEvent?.Invoke(new DownloadStartedEventArgs()));
            Exception failure = null;
            bool completed = false;
            try
            {
                string fileName = DownloadFileModel.Instance().DlISOFileBaseInfo.SourceFileName;
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = Path.GetFileName(uri.LocalPath);
                }
                Directory.CreateDirectory(folder);
                string filePath = Path.Combine(folder, fileName);
                // The length on disk is the resume offset; 0 means a fresh download.
                long existing = File.Exists(filePath) ? new FileInfo(filePath).Length : 0;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "GET";
                request.Timeout = TimeoutMilliseconds;
                request.ReadWriteTimeout = TimeoutMilliseconds;
                request.AllowAutoRedirect = true;
                if (existing > 0)
                {
                    // Asks for "bytes=existing-", e.g. 1000000 bytes on disk gives
                    // "bytes=1000000-".
                    request.AddRange(existing);
                }
                lock (stateLock)
                {
                    currentRequest = request;
                }
                // Covers a Stop that found currentRequest still null. The aborted request then
                // throws in GetResponse.
                if (stopRequested)
                {
                    request.Abort();
                }

                completed = Receive(request, filePath, existing);
            }
            catch (Exception ex)
            {
                failure = ex;
            }

            // A stop wins: an aborted request throws, but the end state is still Stopped, not
            // Cancelled.
            DownloadState endState = stopRequested ? DownloadState.Stopped : (completed ? DownloadState.Completed : DownloadState.Cancelled);
            lock (stateLock)
            {
                currentRequest = null;
                // The state is set before any event is raised, so a handler may call Start again.
                state = endState;
            }
            LogHelper.WriteLog("DownloadService", string.Format("{0} ends {1}{2}", uri, endState, failure != null ? ", " + failure.Message : string.Empty));

            if (endState == DownloadState.Stopped)
            {
                Raise(() => DownloadStoppedEvent?.Invoke(new DownloadEventArgs()));
            }
            else if (endState == DownloadState.Completed)
            {
                Raise(() => DownloadCompletedEvent?.Invoke(new DownloadEventArgs()));
            }
            else
            {
                // Cancelled without an exception means the stream ended before the expected total.
                Exception reason = failure ?? new IOException("The connection closed before the download finished.");
                Raise(() => DownloadCancelledEvent?.Invoke(new DownloadCancelledEventArgs(reason)));
            }
        }

        /// <summary>
        /// Writes the response into filePath, appending when the server answers the range.
        /// Returns true when the whole file is there; throws on a network failure or timeout.
        /// </summary>
        private bool Receive(HttpWebRequest request, string filePath, long existing)
        {
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // 416: nothing left after the part on disk, which is already the whole file.
                HttpWebResponse errorResponse = ex.Response as HttpWebResponse;
                if (existing > 0 && errorResponse != null && errorResponse.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
                {
                    string contentRange = errorResponse.Headers["Content-Range"] ?? string.Empty;
                    long total;
                    // The error response is closed before returning or rethrowing.
                    errorResponse.Close();
                    if (long.TryParse(contentRange.Substring(contentRange.LastIndexOf('/') + 1), out total) && total == existing)
                    {
                        return true;
                    }
                }
                // Any other failure goes to the catch in Download with its stack intact.
                throw;
            }

            using (response)
            {
                // A server that ignores the range sends the whole file, which starts it over.
                bool resume = existing > 0 && response.StatusCode == HttpStatusCode.PartialContent;
                long done = resume ? existing : 0;
                // On a 206, Content-Length is only the remainder. With 1000000 bytes on disk and
                // Content-Length 3000000, total is 4000000. An unknown length (-1) uses the list
                // size instead.
                long total = response.ContentLength >= 0 ? done + response.ContentLength : (long)DownloadFileModel.Instance().DlISOFileBaseInfo.fileSize;

                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(filePath, resume ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    byte[] buffer = new byte[BufferSize];
                    Stopwatch watch = Stopwatch.StartNew();
                    long lastDone = done;
                    long lastTime = 0;
                    int read;
                    // The flag is checked before each read; a blocking read is ended by Abort,
                    // which throws.
                    while (!stopRequested && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;

                        long now = watch.ElapsedMilliseconds;
                        if (now - lastTime >= ProgressIntervalMilliseconds)
                        {
                            // Bytes per second over the last interval, e.g. 3276800 bytes in 500
                            // ms gives 6553600. The divisor is at least 500 here.
                            ReportProgress(done, total, (done - lastDone) * 1000 / (now - lastTime));
                            lastDone = done;
                            lastTime = now;
                        }
                    }
                    // Math.Max avoids dividing by zero when the loop ends right after a report.
                    long elapsed = Math.Max(1, watch.ElapsedMilliseconds - lastTime);
                    ReportProgress(done, total, (done - lastDone) * 1000 / elapsed);
                }
                // An unknown total (0 or less) counts any end of stream as complete.
                return !stopRequested && (total <= 0 || done >= total);
            }
        }

        private void ReportProgress(long done, long total, long speed)
        {
            DownloadSpeedEventArgs args = new DownloadSpeedEventArgs();
            args.DownloadSize = done;
            args.TotalSize = total;
            args.Speed = speed;
            // Capped at 100, since done can pass a wrong total; 0 when the total is unknown.
            args.Progress = total > 0 ? Math.Min(100.0, done * 100.0 / total) : 0;
            Raise(() => DownloadProgressEvent?.Invoke(this, args));
        }

        /// <summary>
        /// A handler that throws must not end the worker thread.
        /// </summary>
        private void Raise(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("DownloadService", string.Format("event handler: {0}", ex.Message));
            }
        }
    }
}
