/*
 * Drives the ISO download page. It starts, pauses and resumes a download through a download
 * service, mirrors the service's progress into bound properties, and leaves the page when the
 * download completes or cannot go on. A status pair, the current status and the one before it, is
 * changed under a shared lock by the service's event handlers, the UI commands and a background
 * monitor thread. The start and stop requests read this pair to reject requests that make no sense
 * in the current state. OnActivate subscribes to the events, restores progress from any partial
 * file on disk and launches both the download and the monitor, and OnDeactivate unsubscribes and
 * reports how long the page was open. The monitor thread wakes every 300 ms, checks connectivity
 * about every five seconds, and stops the download when free disk space runs out or the download
 * folder disappears.
 */
using AppService;
using AppService.Component;
using AppService.VVM;
using Downloader.Business.Contract.Events;
using GarlaRel.Controls;
using GarlaRel.Views;
using GarlaRel.Helper;
using GarlaRel.Manager;
using GarlaRel.Models;
using GarlaRel.Services;
using GarlaRel.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Authentication;
using System.Threading;
using System.Timers;
using System.Windows;
using TS.UI;
using TS.UI.Controls;
using TS.UI.Presentations;
using TS.Common.Helper;
using LogHelper = GarlaRel.Helper.LogHelper;
using Dolinay;

namespace GarlaRel.ViewModel
{
    /// <summary>
    /// Every transfer goes through IDownloadService. Status changes coming from its events, from
    /// the commands and from the monitor thread are taken under downloadLock.
    /// </summary>
    class DownloadISOViewModel : BaseViewModel
    {
        /// <summary>
        /// Created on the first OnActivate and kept across activations. Handlers are attached in
        /// OnActivate and detached in OnDeactivate.
        /// </summary>
        private IDownloadService downloadService;
        /// <summary>
        /// Status before the last transition. CheckNetworkNormal restores it when the network comes
        /// back. StartDownloadISOTask and StopDownloadISOTask compare it with dlStatus, and when
        /// the two are equal the last transition changed nothing, so the request is refused (Start
        /// still proceeds when the status is DOWNLOAD_NORMAL).
        /// </summary>
        private DownloadStatus oldDlStatus;
        private ILanguageService languageSer;
        private const ulong oneMs = 60U;       // 60 times 
        /// <summary>
        /// Seconds spent on the page, counted by durationTimer and bucketed by SendDurationTimesGA
        /// on deactivation. It is reset to zero in OnActivate.
        /// </summary>
        private ulong durationTimes;
        /// <summary>
        /// True when part of the ISO was already on disk at activation. DownloadCompletedHandler
        /// uses it to report the completion as resumed or single-run.
        /// </summary>
        private bool downloadedPartFile = false;
        private AppConfigHelper AppConfigObj;
        /// <summary>
        /// Host pinged by CheckNetworkNormal. The constructor replaces it with the pingAddress
        /// config value when that value is non-empty.
        /// </summary>
        private string pingAddress = "203.0.113.10";

        private Thread checkNetworkThread;
        /// <summary>
        /// Stop flag for the monitor thread. It is set on completion, on disk-space or
        /// missing-folder errors, on drive removal and by StopCheckNetworkNormalTask, and it is
        /// cleared only in OnActivate.
        /// </summary>
        private bool bStopCheck = false;
        /// <summary>
        /// The monitor thread uses these timestamps to run CheckNetworkNormal once more than 5000
        /// ms have passed since the last check.
        /// </summary>
        private DateTime curDateTime;
        private DateTime preDateTime;

        /// <summary>
        /// Bytes on disk so far. Progress events only ever raise it, and CheckNetworkNormal
        /// compares it before and after its pings to see whether data is still arriving.
        /// </summary>
        private ulong downloadSize;
        public ulong DownloadSize
        {
            get
            {
                return downloadSize;
            }

            set
            {
                downloadSize = value;
                NotifyOfPropertyChange("DownloadSize");
            }
        }

        private ulong totalSize;
        public ulong TotalSize
        {
            get
            {
                return totalSize;
            }

            set
            {
                totalSize = value;
                NotifyOfPropertyChange("TotalSize");
            }
        }

        private ulong downloadSpeed;
        public ulong DownloadSpeed
        {
            get
            {
                return downloadSpeed;
            }

            set
            {
                downloadSpeed = value;
                NotifyOfPropertyChange("DownloadSpeed");
            }
        }

        /// <summary>
        /// Percent from 0 to 100, as OnActivate computes it. StartDownloadISOTask treats any value
        /// above 0.001 as a download whose partial file must still exist.
        /// </summary>
        private double downloadProgress;
        public double DownloadProgress
        {
            get
            {
                return downloadProgress;
            }
            set
            {
                downloadProgress = value;
                NotifyOfPropertyChange("DownloadProgress");
            }
        }

        /// <summary>
        /// Writers outside OnActivate use this property so the view is notified; OnActivate writes
        /// the backing field directly.
        /// </summary>
        private DownloadStatus dlStatus;
        public DownloadStatus DlStatus
        {
            get
            {
                return dlStatus;
            }

            set
            {
                dlStatus = value;
                NotifyOfPropertyChange("DlStatus");
            }
        }

        private string downloadIsoNameTip = string.Empty;
        public string DownloadIsoNameTip
        {
            get
            {
                return downloadIsoNameTip;
            }
            set
            {
                downloadIsoNameTip = value;
                NotifyOfPropertyChange("DownloadIsoNameTip");
            }
        }

        private string netWorkExceptionInfo = string.Empty;
        public string NetWorkExceptionInfo
        {
            get
            {
                return netWorkExceptionInfo;
            }
            set
            {
                netWorkExceptionInfo = value;
                NotifyOfPropertyChange("NetWorkExceptionInfo");
            }
        }

        private bool enableStartDownloadTask = true;
        public bool EnableStartDownloadTask
        {
            get
            {
                return enableStartDownloadTask;
            }
            set
            {
                enableStartDownloadTask = value;
                NotifyOfPropertyChange("EnableStartDownloadTask");
            }
        }

        private bool enableStopDownloadTask = true;
        public bool EnableStopDownloadTask
        {
            get
            {
                return enableStopDownloadTask;
            }
            set
            {
                enableStopDownloadTask = value;
                NotifyOfPropertyChange("EnableStopDownloadTask");
            }
        }

        /// <summary>
        /// Set when the service reports a cancellation. While it is set, CheckNetworkNormal keeps
        /// the status DOWNLOAD_ABNORMAL and shows the timeout text even after connectivity returns,
        /// until StartDownloadISOTask clears it.
        /// </summary>
        private bool downloadCancelledException;
        public bool DownloadCancelledException
        {
            get
            {
                return downloadCancelledException;
            }
            set
            {
                downloadCancelledException = value;
                NotifyOfPropertyChange("DownloadCancelledException");
            }
        }

        /// <summary>
        /// Set when a ping round fails, and also set just before each call to the service's Start.
        /// A cancellation clears it, and so does CheckNetworkNormal once the network is back during
        /// DOWNLOAD_ABNORMAL.
        /// </summary>
        private bool networkConnectException;
        public bool NetworkConnectException
        {
            get
            {
                return networkConnectException;
            }
            set
            {
                networkConnectException = value;
                NotifyOfPropertyChange("NetworkConnectException");
            }
        }

        /// <summary>
        /// Guards the status pair and the button and error flags, which the service handlers, the
        /// commands and the monitor thread all change.
        /// </summary>
        private object downloadLock = new object();
        /// <summary>
        /// Ticks once per second while the page is active, and OnTimedEvent adds each tick to
        /// durationTimes.
        /// </summary>
        private System.Timers.Timer durationTimer = new System.Timers.Timer();
        private DriveDetector driveDetector = new DriveDetector();  // 监听驱动器是否断开

        /// <summary>
        /// Download folder captured at activation. OnDriveRemoved compares its root with the drive
        /// that was removed.
        /// </summary>
        private string curDownloadPath = string.Empty;
        private object downloadContinueLock = new object();         // 禁止快速连续点击继续下载按钮

        /// <summary>
        /// Reads GarlaRel.exe.config once for the ping host and resolves the language service from
        /// the IoC container. The download service itself is created later, in OnActivate.
        /// </summary>
        public DownloadISOViewModel() : base()
        {
            AppConfigObj = new AppConfigHelper("GarlaRel.exe.config");
            string configuredPingAddress = AppConfigObj.ReadConfig("pingAddress");
            if (!string.IsNullOrEmpty(configuredPingAddress)) pingAddress = configuredPingAddress;
            languageSer = AppService.Core.IoC.Get<AppService.Component.ILanguageService>();
        }

        public override void OnViewLoaded(IView view)
        {
            base.OnViewLoaded(view);
            DownloadCancelledException = false;
            NetworkConnectException = false; // NETWORK_BREAK?  DownloadCancelledException(timout) : NetworkConnectException (network)
            // Puts the file name into the localized waiting tip. LanguageSer_LanguageChangedEvent
            // rebuilds the same text when the language changes.
            DownloadIsoNameTip = string.Format(GetLanguageString("download_iso_page_wati_tip"), DownloadFileModel.Instance().DlISOFileBaseInfo.fileName);
        }

        /// <summary>
        /// Resets every status and flag to the idle state, wires up the events, restores any
        /// partial progress from disk, then starts the download and the monitor thread. The start
        /// runs last because it reads the status pair, the enable flag and downloadProgress set
        /// above.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            // DOWNLOAD_STOP with oldDlStatus set to DOWNLOAD_UNKNOWN makes the two differ, so the
            // first StartDownloadISOTask call passes its guards.
            dlStatus = DownloadStatus.DOWNLOAD_STOP;
            oldDlStatus = DownloadStatus.DOWNLOAD_UNKNOWN;
            enableStartDownloadTask = true;
            enableStopDownloadTask = true;
            bStopCheck = false;
            downloadCancelledException = false;
            networkConnectException = false;
            durationTimes = 0;
            // The instance survives deactivation, so a later activation reuses it.
            if (downloadService == null)
            {
                downloadService = new DownloadService();
            }
            if (downloadService != null)
            {
                downloadService.DownloadStartedEvent += DownloadStartedHandler;
                downloadService.DownloadCompletedEvent += DownloadCompletedHandler;
                downloadService.DownloadStoppedEvent += DownloadStoppedHandler;
                downloadService.DownloadCancelledEvent += DownloadCancelledHandler;
                downloadService.DownloadProgressEvent += DownloadProgressHandler;
            }
            if (driveDetector != null)
            {
                driveDetector.DeviceRemoved += OnDriveRemoved;
            }
            if (durationTimer != null)
            {
                durationTimer.Elapsed += OnTimedEvent;
                durationTimer.Interval = 1000;    // count time per seconds
                durationTimer.Enabled = true;
                durationTimer.Start();
            }

            // init UI display
            ConfigItemInfo configItemInfoObj = null;
            FilePathHelper.GetInstance().LoadConfigItemInfo(ref configItemInfoObj);
            downloadedPartFile = false;
            // The partial file is looked for under the configured download folder with the source
            // file name. StartDownloadISOTask and DownloadCompletedHandler build the same path.
            string localIsoFilePath = Path.Combine(configItemInfoObj.DownloadPath, DownloadFileModel.Instance().DlISOFileBaseInfo.SourceFileName);
            curDownloadPath = configItemInfoObj.DownloadPath;
            downloadedPartFile = File.Exists(localIsoFilePath);
            if (downloadedPartFile)
            {
                DownloadSize = ParseFileHelper.ParseFileSize(localIsoFilePath);
                TotalSize = DownloadFileModel.Instance().DlISOFileBaseInfo.fileSize;
                DownloadSpeed = 0;
                // Percent of the file already on disk. For example, 1,000,000,000 of 4,000,000,000
                // bytes gives 25.
                DownloadProgress = downloadSize * 100f / totalSize;
            }
            else
            {
                DownloadSize = 0;
                TotalSize = DownloadFileModel.Instance().DlISOFileBaseInfo.fileSize;
                DownloadSpeed = 0;
                DownloadProgress = 0;
            }

            // Detached again in OnDeactivate.
            languageSer.LanguageChangedEvent += LanguageSer_LanguageChangedEvent;

            // start tast
            string logMsg = string.Format("OnActivate, DlStatus ={0}, oldStatus = {1}", DlStatus.ToString(), oldDlStatus.ToString());
            LogHelper.WriteLog(string.Empty, logMsg);
            // When this refuses for lack of space it sets bStopCheck, so the monitor thread
            // started next exits on its first check.
            StartDownloadISOTask();
            StartCheckNetworkNormalTask();
        }

        /// <summary>
        /// Undoes each subscription made in OnActivate and sends the time-on-page bucket. It stops
        /// neither the download nor the monitor thread; OnClosing, BackCommand and the completion
        /// and error paths do that.
        /// </summary>
        public override void OnDeactivate()
        {
            languageSer.LanguageChangedEvent -= LanguageSer_LanguageChangedEvent;
            if (durationTimer != null)
            {
                durationTimer.Stop();
                durationTimer.Elapsed -= OnTimedEvent;
                SendDurationTimesGA();
            }
            if (downloadService != null)
            {
                downloadService.DownloadStartedEvent -= DownloadStartedHandler;
                downloadService.DownloadCompletedEvent -= DownloadCompletedHandler;
                downloadService.DownloadStoppedEvent -= DownloadStoppedHandler;
                downloadService.DownloadCancelledEvent -= DownloadCancelledHandler;
                downloadService.DownloadProgressEvent -= DownloadProgressHandler;
            }
            if (driveDetector != null)
            {
                driveDetector.DeviceRemoved -= OnDriveRemoved;
            }
            base.OnDeactivate();
        }

        /// <summary>
        /// While the status is NORMAL, STOP or ABNORMAL, the user must confirm: Yes stops the
        /// download and the monitor and lets the window close, and No cancels the close. In any
        /// other status the window closes after the same stop calls, and StopDownloadISOTask then
        /// returns early because it acts only in NORMAL or ABNORMAL.
        /// </summary>
        public override void OnClosing(ref bool isCancel)
        {
            if (dlStatus == DownloadStatus.DOWNLOAD_NORMAL || dlStatus == DownloadStatus.DOWNLOAD_STOP || dlStatus == DownloadStatus.DOWNLOAD_ABNORMAL)
            {
                if (YesNoMessageDialogCustom.ShowMessage(GetLanguageString("app_running_ask_close"), "",
                                                        GetLanguageString("btn_ok"), GetLanguageString("btn_cancel"), MessageBoxImage.Question, Application.Current.MainWindow) == TS.UI.Controls.MessageBoxResult.Yes)
                {
                    _gAManager.AsynSendGAReport("MirrorBownload", "DownloadingSituation", "DownloadingCloseSteup");
                    StopDownloadISOTask();
                    StopCheckNetworkNormalTask();
                    isCancel = false;
                }
                else
                {
                    isCancel = true;
                }
            }
            else
            {
                StopDownloadISOTask();
                StopCheckNetworkNormalTask();
                isCancel = false;
            }
            base.OnClosing(ref isCancel);
        }

        /// <summary>
        /// Raised on a timer thread once per second, and each call adds one second to
        /// durationTimes.
        /// </summary>
        public void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            durationTimes++;
        }

        // COMMAND
        public RelayCommand DownloadStopCommand
        {
            get
            {
                // Each read of the property builds a new command. The action only asks the service
                // to pause; the status changes later, in DownloadStoppedHandler.
                return new RelayCommand((p) =>
                {
                    StopDownloadISOTask();
                });
            }
        }

        public RelayCommand DownloadContinueCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // Overlapping clicks run one at a time here. After the first one,
                    // StartDownloadISOTask's cleared enable flag turns the later ones away.
                    lock (downloadContinueLock)
                    {
                        StartDownloadISOTask();
                        _gAManager.AsynSendGAReport("MirrorBownload", "DownloadingSituation", "ClickContinue");
                    }
                });
            }
        }

        public RelayCommand BackCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // Uses the same confirmation as OnClosing. No leaves both the page and the
                    // download untouched, and Yes stops both tasks before navigating back. Any
                    // other status navigates back at once.
                    if (dlStatus == DownloadStatus.DOWNLOAD_NORMAL || dlStatus == DownloadStatus.DOWNLOAD_STOP || dlStatus == DownloadStatus.DOWNLOAD_ABNORMAL)
                    {
                        if (YesNoMessageDialogCustom.ShowMessage(GetLanguageString("download_iso_page_downloading_ask_return"), "",
                                                                GetLanguageString("btn_ok"), GetLanguageString("btn_cancel"), MessageBoxImage.Question, Application.Current.MainWindow) == TS.UI.Controls.MessageBoxResult.Yes)
                        {
                            _gAManager.AsynSendGAReport("MirrorBownload", "DownloadingSituation", "DownloadingBack");
                            StopDownloadISOTask();
                            StopCheckNetworkNormalTask();
                        }
                        else
                        {
                            return;
                        }
                    }
                    if (_view != null)
                    {
                        NavigationHelper.BrowseBack("/GarlaRel;component/Views/ImportISOView.xaml", _view.NavigationFrame);
                    }
                });
            }
        }

        /// <summary>
        /// Marks the download as running and re-enables Continue, which StartDownloadISOTask
        /// disabled when it asked the service to start.
        /// </summary>
        public void DownloadStartedHandler(DownloadStartedEventArgs args)
        {
            lock (downloadLock)
            {
                oldDlStatus = DlStatus;
                DlStatus = DownloadStatus.DOWNLOAD_NORMAL;
                string logMsg = string.Format("DownloadStartedHandler, DlStatus ={0}, oldStatus = {1}", DlStatus.ToString(), oldDlStatus.ToString());
                LogHelper.WriteLog(string.Empty, logMsg);
                if (!enableStartDownloadTask)
                {
                    EnableStartDownloadTask = true;
                }
                if (enableStopDownloadTask)
                {
                    EnableStopDownloadTask = true;
                }
            }
        }

        /// <summary>
        /// Publishes the finished ISO path for the next view, reports the result, removes the
        /// service's sidecar file, increments the persisted completion count, stops the monitor and
        /// moves on to the device view. Each of the two cleanup blocks logs and swallows its own
        /// exception, so navigation still happens.
        /// </summary>
        public void DownloadCompletedHandler(DownloadEventArgs args)
        {
            lock (downloadLock)
            {
                oldDlStatus = DlStatus;
                // Coming from a running download, both fields end up NORMAL, so a later
                // StopDownloadISOTask returns early because the pair is equal.
                DlStatus = DownloadStatus.DOWNLOAD_NORMAL;
            }
            ConfigItemInfo configItemInfoObj = null;
            FilePathHelper.GetInstance().LoadConfigItemInfo(ref configItemInfoObj);
            // Same path that OnActivate and StartDownloadISOTask build, so the next page gets the
            // file this page wrote.
            DeviceMediumModel.Instance().CurSelectedIsoPath = Path.Combine(configItemInfoObj.DownloadPath, DownloadFileModel.Instance().DlISOFileBaseInfo.SourceFileName);
            _gAManager.AsynSendGAReport("MirrorBownload", "DownloadCompleted", downloadedPartFile ? "Interrupt" : "OneTime");
            try
            {
                // delete download file, if it exists
                string downloadidcfgfile = Path.Combine(configItemInfoObj.DownloadPath, DownloadFileModel.Instance().DlISOFileBaseInfo.SourceFileName) + ".download.cfg";
                // The .download.cfg file sits next to the ISO, and this is the only place it is
                // removed, after a finished download.
                if (!string.IsNullOrEmpty(downloadidcfgfile) && File.Exists(downloadidcfgfile))
                {
                    DeleteFileHelper.DeleteFile(downloadidcfgfile);
                }
            }
            catch (Exception exception)
            {
                string logMsg = string.Format("DownloadCompletedHandler, {0}", exception.Message);
                LogHelper.WriteLog(string.Empty, logMsg);
            }

            try
            {
                int dlTimes = 0;
                DllWrapper.Weblog.__nabaa111dbbab812e2ffa3ab7.Instance().GetRegEmail();
                string KeyNameString = string.Format("{0}_{1}", "", "DownloadTimes");
                string dlTimesString = AppConfigObj.ReadConfig(KeyNameString);
                // A missing or empty value starts the count at 1. Otherwise the stored number is
                // parsed and incremented, so "3" becomes "4", which is both reported and written
                // back under the same key.
                if (string.IsNullOrEmpty(dlTimesString))
                {
                    dlTimes = 1;
                    dlTimesString = dlTimes.ToString();
                }
                else
                {
                    dlTimes = StringUtil.StrToInt(dlTimesString, 0);
                    dlTimes++;
                    dlTimesString = dlTimes.ToString();
                }
                _gAManager.AsynSendGAReport("MirrorBownload", "DownloadTimes", dlTimesString);
                AppConfigObj.WriteConfig(new KeyValuePair<string, string>(KeyNameString, dlTimesString));
            }
            catch (Exception error)
            {
                string logMsg = string.Format("DownloadCompletedHandler {0}", error.Message);
                LogHelper.WriteLog(string.Empty, logMsg);
            }
            // Ends the monitor thread at its next check, before navigation leaves the page.
            bStopCheck = true;
            if (_view != null)
            {
                NavigationHelper.GoToPage("/GarlaRel;component/Views/DeviceMediumView.xaml", _view.NavigationFrame);
            }
        }

        /// <summary>
        /// Records the pause and re-enables Pause, which StopDownloadISOTask disabled. Continue
        /// stays as it was.
        /// </summary>
        public void DownloadStoppedHandler(DownloadEventArgs args)
        {
            lock (downloadLock)
            {
                oldDlStatus = DlStatus;
                DlStatus = DownloadStatus.DOWNLOAD_STOP;
                string logMsg = string.Format("DownloadStoppedHandler, DlStatus ={0}, oldStatus = {1}", DlStatus.ToString(), oldDlStatus.ToString());
                LogHelper.WriteLog(string.Empty, logMsg);
                if (!enableStopDownloadTask)
                {
                    EnableStopDownloadTask = true;
                }
            }
        }

        /// <summary>
        /// Treats a service cancellation as an error. The status becomes ABNORMAL only once, so a
        /// repeated cancel keeps the saved previous status. Continue is re-enabled, and the timeout
        /// flag replaces the network flag.
        /// </summary>
        public void DownloadCancelledHandler(DownloadCancelledEventArgs args)
        {
            lock (downloadLock)
            {
                if (dlStatus != DownloadStatus.DOWNLOAD_ABNORMAL)
                {
                    oldDlStatus = dlStatus;
                    DlStatus = DownloadStatus.DOWNLOAD_ABNORMAL;
                }
                if (!enableStartDownloadTask)
                {
                    EnableStartDownloadTask = true;
                }
                DownloadCancelledException = true;
                NetworkConnectException = false;
                _gAManager.AsynSendGAReport("MirrorBownload", "DownloadingSituation", "ErrorInternet");
            }
            // The exception message is logged and the timeout text is shown only when args is
            // given.
            if (args != null)
            {
                string logMsg = string.Format("DownloadCancelledHandler {0}", args.Exception.Message);
                LogHelper.WriteLog(string.Empty, logMsg);
                NetWorkExceptionInfo = GetLanguageString("download_iso_page_timeout");
                _gAManager.AsynSendGAReport("MirrorBownload", "DownloadingSituation", "DownloadInternetTimeOut");
            }
        }

        /// <summary>
        /// Progress only moves forward. An event whose byte count is not above the shown
        /// DownloadSize is dropped entirely, so a late or repeated event cannot make the numbers go
        /// back.
        /// </summary>
        public void DownloadProgressHandler(object sender, DownloadSpeedEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    if (Convert.ToUInt64(args.DownloadSize) > DownloadSize)
                    {
                        DownloadSize = Convert.ToUInt64(args.DownloadSize);
                    }
                    else
                    {
                        return;
                    }
                    // TotalSize also only grows, so it keeps the value from the file metadata when
                    // the service reports less.
                    if (Convert.ToUInt64(args.TotalSize) > TotalSize)
                    {
                        TotalSize = Convert.ToUInt64(args.TotalSize);
                    }
                    DownloadSpeed = Convert.ToUInt64(args.Speed);
                    // The bar is updated only when the new value exceeds the shown one by more
                    // than 0.001, so smaller or backward moves are ignored.
                    if ((args.Progress - DownloadProgress) > 0.001)
                    {
                        DownloadProgress = args.Progress;
                    }
                }
            }
            catch(Exception error)
            {
                string logMsg = string.Format("DownloadProgressHandler Exception {0}", error.Message);
                LogHelper.WriteLog(string.Empty, logMsg);
            }
        }

        /// <summary>
        /// Validates the request, checks that the partial file still exists and that the disk has
        /// room, then asks the service to start. The result arrives later through
        /// DownloadStartedHandler or DownloadCancelledHandler. Only the guards and the flag change
        /// run under downloadLock, so the slower disk and file checks do not hold it.
        /// </summary>
        private void StartDownloadISOTask()
        {
            lock (downloadLock)
            {
                // Refuses when the last transition left the status unchanged, unless the download
                // is already NORMAL. For example, after a second stop event both fields are
                // DOWNLOAD_STOP and nothing starts.
                if (dlStatus != DownloadStatus.DOWNLOAD_NORMAL && oldDlStatus == dlStatus)
                {
                    return;
                }
                // DOWNLOAD_UNKNOWN, and any other status outside these three, never starts a
                // download.
                if (!(dlStatus == DownloadStatus.DOWNLOAD_STOP || dlStatus == DownloadStatus.DOWNLOAD_NORMAL || dlStatus == DownloadStatus.DOWNLOAD_ABNORMAL))
                {
                    return;
                }
                if (!enableStartDownloadTask)
                {
                    return;
                }
                // This flag is cleared inside the lock so a second start request is rejected. It
                // stays rejected until DownloadStartedHandler or DownloadCancelledHandler sets it
                // back to true, or the start below fails.
                EnableStartDownloadTask = false;
            }
            try
            {
                // target directory disk space
                ConfigItemInfo configItemInfoObj = null;
                FilePathHelper.GetInstance().LoadConfigItemInfo(ref configItemInfoObj);
                // Free space, in bytes, on the download folder's volume; it is checked below
                // against what is still missing.
                ulong specifyDirectoryFreeSpace = (ulong)DiskHelper.GetSpecifyDirectoryFreeSpace(configItemInfoObj.DownloadPath);
                ulong hadDownSize = 0;
                string localIsoFilePath = Path.Combine(configItemInfoObj.DownloadPath, DownloadFileModel.Instance().DlISOFileBaseInfo.SourceFileName);
                if (!string.IsNullOrEmpty(localIsoFilePath) && File.Exists(localIsoFilePath))
                {
                    FileInfo localFileObj = new FileInfo(localIsoFilePath);
                    hadDownSize = (ulong)localFileObj.Length;
                }
                // Progress above zero means part of the file should be on disk. If the file is
                // gone, the user is told and the page goes back without starting.
                if (downloadProgress > 0.001f)
                {
                    if (string.IsNullOrEmpty(localIsoFilePath) || (!File.Exists(localIsoFilePath)))
                    {
                        string langTips = GetLanguageString("import_iso_page_no_found_downloaded_file");
                        DispatcherHelper.CheckInvokeOnUI(() =>
                         {
                             OkMessageDialogCustom.ShowMessage(langTips, "", "Ok", MessageBoxImage.Exclamation, Application.Current.MainWindow);
                         });
                        if (_view != null)
                        {
                            NavigationHelper.BrowseBack("/GarlaRel;component/Views/ImportISOView.xaml", _view.NavigationFrame);
                        }
                        return;
                    }
                }

                ulong reservationSpace = 52428800;   // 50MB
                // The volume needs the 50 MB reserve plus the bytes still missing. With a
                // 4,000,000,000-byte ISO and 1,000,000,000 bytes on disk, at least 3,052,428,800
                // bytes must be free.
                if (specifyDirectoryFreeSpace < reservationSpace + (DownloadFileModel.Instance().DlISOFileBaseInfo.fileSize - hadDownSize))
                {
                    bStopCheck = true;
                    string warnMsg = string.Format(GetLanguageString("download_iso_page_warn_disk_space"), Path.GetPathRoot(configItemInfoObj.DownloadPath),
                        StorageUnitConversionHelper.HumanizeStorageSize(DownloadFileModel.Instance().DlISOFileBaseInfo.fileSize - hadDownSize),
                        Path.GetPathRoot(configItemInfoObj.DownloadPath),
                        StorageUnitConversionHelper.HumanizeStorageSize(DownloadFileModel.Instance().DlISOFileBaseInfo.fileSize - hadDownSize + reservationSpace));
                    DispatcherHelper.CheckInvokeOnUI(() =>
                    {
                        OkMessageDialogCustom.ShowMessage(warnMsg, "", "Ok", MessageBoxImage.Exclamation, Application.Current.MainWindow);
                    });
                    _gAManager.AsynSendGAReport("MirrorBownload", "BeforeDownloadSituation", "NoEnoughSpace");
                    // A stopped or errored download is marked stopped before leaving, while a
                    // running one keeps its status.
                    if (dlStatus != DownloadStatus.DOWNLOAD_NORMAL)
                    {
                        oldDlStatus = DlStatus;
                        DlStatus = DownloadStatus.DOWNLOAD_STOP;
                    }
                    if (_view != null)
                    {
                        NavigationHelper.BrowseBack("/GarlaRel;component/Views/ImportISOView.xaml", _view.NavigationFrame);
                    }
                    return;
                }

                Uri downUri = new Uri(DownloadFileModel.Instance().DlISOFileBaseInfo.UrlAddr);
                LogHelper.WriteLog(string.Empty, "StartDownloadISOTask, Call Start.");
                string logMsg = string.Format("{0}, {1}", configItemInfoObj.DownloadPath, downUri);
                LogHelper.WriteLog(string.Empty, logMsg);
                // The flags are reset before Start, so any later DownloadCancelledHandler or
                // CheckNetworkNormal update overrides them.
                lock (downloadLock)
                {
                    DownloadCancelledException = false;
                    NetworkConnectException = true;
                }
                downloadService.Start(configItemInfoObj.DownloadPath, downUri);
                string system = string.Empty;
                // The report label is the file name before ".iso", or before ".ISO" when the
                // lowercase form is absent, so "Win10.iso" gives "Win10". A name with neither, or
                // one that starts with the extension, sends no report.
                int indexOfTag = DownloadFileModel.Instance().DlISOFileBaseInfo.fileName.Contains(".iso") ? (DownloadFileModel.Instance().DlISOFileBaseInfo.fileName.IndexOf(".iso")) : (DownloadFileModel.Instance().DlISOFileBaseInfo.fileName.IndexOf(".ISO"));
                if (indexOfTag > 0)
                {
                    system = DownloadFileModel.Instance().DlISOFileBaseInfo.fileName.Substring(0, indexOfTag);
                    _gAManager.AsynSendGAReport("MirrorBownload", "StartDownload", system);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Empty, string.Format("StartDownloadISOTask {0}", ex.Message));
                // No download was started, so Continue is offered again.
                EnableStartDownloadTask = true;
            }
        }

        /// <summary>
        /// Asks the service to pause and disables Pause until DownloadStoppedHandler re-enables it.
        /// It returns early when the status pair is equal or the status is neither NORMAL nor
        /// ABNORMAL.
        /// </summary>
        private void StopDownloadISOTask()
        {
            lock (downloadLock)
            {
                if (oldDlStatus == dlStatus)
                {
                    return;
                }
                if (!(dlStatus == DownloadStatus.DOWNLOAD_NORMAL || dlStatus == DownloadStatus.DOWNLOAD_ABNORMAL))
                {
                    return;
                }
                if (enableStopDownloadTask)
                {
                    EnableStopDownloadTask = false;
                }
            }
            _gAManager.AsynSendGAReport("MirrorBownload", "DownloadingSituation", "ClickPause");
            LogHelper.WriteLog(string.Empty, "StopDownloadISOTask, Call Stop.");
            downloadService.Stop();
            // Short pause after Stop before the caller goes on, for example before OnClosing stops
            // the monitor or BackCommand navigates.
            Thread.Sleep(50);
        }

        /// <summary>
        /// Reports time on page in five-minute buckets labelled by their upper bound: 450 seconds
        /// gives "10" and 300 gives "5". Zero seconds, and anything over 2400 seconds (40 minutes),
        /// falls into "Other".
        /// </summary>
        private void SendDurationTimesGA()
        {
            string durationStr = string.Empty;
            if (durationTimes > 0 && durationTimes <= 300)
            {
                durationStr = "5";
            }
            else if (durationTimes > 300 && durationTimes <= 600)
            {
                durationStr = "10";
            }
            else if (durationTimes > 600 && durationTimes <= 900)
            {
                durationStr = "15";
            }
            else if (durationTimes > 900 && durationTimes <= 1200)
            {
                durationStr = "20";
            }
            else if (durationTimes > 1200 && durationTimes <= 1500)
            {
                durationStr = "25";
            }
            else if (durationTimes > 1500 && durationTimes <= 1800)
            {
                durationStr = "30";
            }
            else if (durationTimes > 1800 && durationTimes <= 2100)
            {
                durationStr = "35";
            }
            else if (durationTimes > 2100 && durationTimes <= 2400)
            {
                durationStr = "40";
            }
            else
            {
                durationStr = "Other";
            }
            _gAManager.AsynSendGAReport("MirrorBownload", "ResidenceTime", durationStr);
        }

        /// <summary>
        /// Rebuilds the localized texts. The network message is refreshed only while the status is
        /// ABNORMAL.
        /// </summary>
        private void LanguageSer_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            DownloadIsoNameTip = string.Format(GetLanguageString("download_iso_page_wati_tip"), DownloadFileModel.Instance().DlISOFileBaseInfo.fileName);
            if (dlStatus == DownloadStatus.DOWNLOAD_ABNORMAL)
            {
                NetWorkExceptionInfo = GetLanguageString("download_iso_page_network_exception");
            }
        }

        /// <summary>
        /// Performs one connectivity check on the monitor thread: five pings 200 ms apart, taking
        /// at least one second. A failure moves the status to ABNORMAL and remembers the previous
        /// one, and a success while ABNORMAL restores it unless a cancellation is pending.
        /// </summary>
        private void CheckNetworkNormal()
        {
            bool bRet = false;
            ulong bakDownloadSize = downloadSize;
            for (int i = 0; i < 5; i++)
            {
                bRet |= NetworkHelper.CheckNormalNetworkConnect(pingAddress);
                Thread.Sleep(200);
            }
            // Growth of downloadSize during the pings also counts as connected, so a download that
            // keeps receiving data is never flagged, even when the ping host is unreachable.
            bRet = bRet || (bakDownloadSize != downloadSize);
            string logMsg = string.Empty;
            if (!bRet)
            {
                // Speed is zeroed outside the lock; only the status switch and the flag are taken
                // under it.
                DownloadSpeed = 0;
                lock (downloadLock)
                {
                    if (dlStatus != DownloadStatus.DOWNLOAD_ABNORMAL)
                    {
                        oldDlStatus = DlStatus;
                        DlStatus = DownloadStatus.DOWNLOAD_ABNORMAL;
                        logMsg = string.Format("CheckNetworkNormal: Abnormal,  DlStatus ={0}, oldStatus = {1}", DlStatus.ToString(), oldDlStatus.ToString());
                        LogHelper.WriteLog(string.Empty, logMsg);
                    }
                }
                NetWorkExceptionInfo = GetLanguageString("download_iso_page_network_exception");
                lock (downloadLock)
                {
                    NetworkConnectException = true;
                }
                logMsg = string.Format("CheckNetworkNormal, bRet = {0}", bRet.ToString());
                LogHelper.WriteLog(string.Empty, logMsg);
            }
            else
            {
                lock (downloadLock)
                {
                    if (dlStatus == DownloadStatus.DOWNLOAD_ABNORMAL)
                    {
                        // After a cancellation the status stays ABNORMAL with the timeout text.
                        // Only a plain network loss is undone by restoring oldDlStatus.
                        if (downloadCancelledException)
                        {
                            NetWorkExceptionInfo = GetLanguageString("download_iso_page_timeout");
                        }
                        else
                        {
                            // Swapping the pair makes the two fields differ again, so
                            // StartDownloadISOTask and StopDownloadISOTask accept the next
                            // request.
                            DlStatus = oldDlStatus;
                            oldDlStatus = DownloadStatus.DOWNLOAD_ABNORMAL;
                            logMsg = string.Format("CheckNetworkNormal: Normal,  DlStatus ={0}, oldStatus = {1}", DlStatus.ToString(), oldDlStatus.ToString());
                            LogHelper.WriteLog(string.Empty, logMsg);
                        }

                        NetworkConnectException = false;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the monitor thread, which runs until bStopCheck is set or the field no longer
        /// names it. Exceptions from each pass are logged and swallowed, so one failure does not
        /// end monitoring.
        /// </summary>
        private void StartCheckNetworkNormalTask()
        {
            // Only one monitor thread may exist. The thread clears this field itself when it
            // exits, which allows a later activation to start a new one; a thread the field no
            // longer names (stopped, then replaced) exits too.
            if (checkNetworkThread != null)
            {
                return;
            }
            curDateTime = DateTime.Now;
            preDateTime = curDateTime;
            string logMsg = string.Empty;
            ConfigItemInfo configItemInfoObj = null;
            // The configuration is read once here, so the thread keeps watching the folder that
            // was configured when it started.
            FilePathHelper.GetInstance().LoadConfigItemInfo(ref configItemInfoObj);
            checkNetworkThread = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        // The check runs before and after the sleep, so a stop request made during
                        // the 300 ms wait is seen before any more work. CompareExchange clears the
                        // field only if it still names this thread, leaving a newer thread's entry
                        // alone.
                        if (bStopCheck || checkNetworkThread != Thread.CurrentThread)
                        {
                            Interlocked.CompareExchange(ref checkNetworkThread, null, Thread.CurrentThread);
                            break;
                        }
                        Thread.Sleep(300);
                        if (bStopCheck || checkNetworkThread != Thread.CurrentThread)
                        {
                            Interlocked.CompareExchange(ref checkNetworkThread, null, Thread.CurrentThread);
                            break;
                        }
                        curDateTime = DateTime.Now;
                        if ((curDateTime - preDateTime).TotalMilliseconds > 5000) // every 5s
                        {
                            CheckNetworkNormal();
                            preDateTime = curDateTime;
                        }
                        if (Directory.Exists(configItemInfoObj.DownloadPath))
                        {
                            ulong specifyDirectoryFreeSpace = (ulong)DiskHelper.GetSpecifyDirectoryFreeSpace(configItemInfoObj.DownloadPath);
                            // Stops when free space plus the bytes already downloaded no longer
                            // exceeds the file size. A 4,000,000,000-byte file with 1,000,000,000
                            // bytes written and 3,000,000,000 free stops here.
                            if (totalSize >= (specifyDirectoryFreeSpace + downloadSize))
                            {
                                bStopCheck = true;
                                downloadService.Stop();
                                string langTips = string.Format(GetLanguageString("download_iso_page_warn_disk_space2"), Path.GetPathRoot(configItemInfoObj.DownloadPath), Path.GetPathRoot(configItemInfoObj.DownloadPath));
                                DispatcherHelper.CheckInvokeOnUI(() =>
                                {
                                    OkMessageDialogCustom.ShowMessage(langTips, "", "Ok", MessageBoxImage.Exclamation, Application.Current.MainWindow);
                                });
                                if (_view != null)
                                {
                                    NavigationHelper.BrowseBack("/GarlaRel;component/Views/ImportISOView.xaml", _view.NavigationFrame);
                                }
                            }
                        }
                        else
                        {
                            // A missing download folder ends the download only while it is
                            // running; a paused or errored download keeps waiting.
                            if (dlStatus == DownloadStatus.DOWNLOAD_NORMAL)
                            {
                                bStopCheck = true;
                                downloadService.Stop();
                                string langTips = string.Format(GetLanguageString("import_iso_page_no_found_downloaded_file"), Path.GetPathRoot(configItemInfoObj.DownloadPath), Path.GetPathRoot(configItemInfoObj.DownloadPath));
                                DispatcherHelper.CheckInvokeOnUI(() =>
                                {
                                    OkMessageDialogCustom.ShowMessage(langTips, "", "Ok", MessageBoxImage.Exclamation, Application.Current.MainWindow);
                                });
                                if (_view != null)
                                {
                                    NavigationHelper.BrowseBack("/GarlaRel;component/Views/ImportISOView.xaml", _view.NavigationFrame);
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Exceptions are logged and the loop continues with the next pass.
                        logMsg = string.Format("StartCheckNetworkNormalTask, {0}", exception.Message);
                        LogHelper.WriteLog(string.Empty, logMsg);
                    }
                }
                logMsg = string.Format("StartCheckNetworkNormalTask, normal exit, bStopCheck = {0}", bStopCheck.ToString());
                LogHelper.WriteLog(string.Empty, logMsg);
            });
            checkNetworkThread.Start();
        }

        /// <summary>
        /// Signals the monitor thread without joining it. The cleared field and the flag each make
        /// the thread leave at its next check, and the 200 ms sleep gives it time to do so.
        /// </summary>
        private void StopCheckNetworkNormalTask()
        {
            bStopCheck = true;
            checkNetworkThread = null;
            Thread.Sleep(200);
        }

        /// <summary>
        /// When a drive is removed during a running download and that drive is the root of the
        /// download folder, this stops the monitor, pauses the download and goes back a page. The
        /// match is an exact string comparison with Path.GetPathRoot, whose result for D:\ISO is
        /// D:\.
        /// </summary>
        private void OnDriveRemoved(object sender, DriveDetectorEventArgs e)
        {
            if (dlStatus == DownloadStatus.DOWNLOAD_NORMAL)
            {
                if ((Path.GetPathRoot(curDownloadPath) == e.Drive))
                {
                    bStopCheck = true;
                    StopDownloadISOTask();
                    string langTips = GetLanguageString("import_iso_page_no_found_downloaded_file");
                    DispatcherHelper.CheckInvokeOnUI(() =>
                    {
                        OkMessageDialogCustom.ShowMessage(langTips, "", "Ok", MessageBoxImage.Exclamation, Application.Current.MainWindow);
                    });
                    if (_view != null)
                    {
                        NavigationHelper.BrowseBack("/GarlaRel;component/Views/ImportISOView.xaml", _view.NavigationFrame);
                    }
                }
            }
        }
    }
}
