/*
 * Declares a download of a URI to a path that can be stopped, exposes its DownloadState and
 * reports through events.
 */
using System;
using Downloader.Business.Contract.Enums;

namespace GarlaRel.Services
{
    public interface IDownloadService
    {
        void Start(string path, Uri uri);

        void Stop();

        DownloadState State { get; }

        event Downloader.Business.Contract.Events.DownloadDelegates.DownloadStartedHandler DownloadStartedEvent;

        event Downloader.Business.Contract.Events.DownloadDelegates.DownloadCompletedHandler DownloadCompletedEvent;

        event Downloader.Business.Contract.Events.DownloadDelegates.DownloadStoppedHandler DownloadStoppedEvent;

        event Downloader.Business.Contract.Events.DownloadDelegates.DownloadCancelledHandler DownloadCancelledEvent;

        /// <summary>
        /// Unlike the other events, this uses the program's own DownloadSpeedEventArgs, not a
        /// Downloader library delegate.
        /// </summary>
        event DownloadProgressHandler DownloadProgressEvent;
    }
}
