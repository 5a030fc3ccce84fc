// Stand-in for the outside Downloader library: only the state enum, the delegates and the
// event-args types GarlaRel names. The downloading itself is GarlaRel's own DownloadService.
using System;

namespace Downloader.Business.Contract.Enums
{
    public enum DownloadState
    {
        Initialized,
        Running,
        Stopped,
        Completed,
        Cancelled
    }
}

namespace Downloader.Business.Contract.Events
{
    public class DownloadEventArgs : EventArgs
    {
    }

    public class DownloadStartedEventArgs : DownloadEventArgs
    {
    }

    public class DownloadCancelledEventArgs : DownloadEventArgs
    {
        public DownloadCancelledEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public static class DownloadDelegates
    {
        public delegate void DownloadStartedHandler(DownloadStartedEventArgs args);
        public delegate void DownloadCompletedHandler(DownloadEventArgs args);
        public delegate void DownloadStoppedHandler(DownloadEventArgs args);
        public delegate void DownloadCancelledHandler(DownloadCancelledEventArgs args);
    }
}
