/*
 * Drives the page where the user picks a USB drive or CD/DVD drive as the target for burning the
 * chosen ISO image, plus a partition type for USB targets. On activation it subscribes to drive
 * arrival and removal, language changes and the UDiskBootable refresh events, then rescans devices
 * on a background thread. The CD list is rebuilt from deviceManager, while the USB list is cleared
 * and refilled entry by entry through RefreshDeviceEventHandler, with its selection restored in
 * RefreshDeviceEndEventHandler. The burn command runs a chain of checks on its own thread and
 * stops at the first failure with a dialog; when all pass, it stores the chosen target in
 * BurnISOModel and navigates to the burn page. Both worker threads are tracked in fields that are
 * reset to null when they finish, because a non-null field blocks a new burn and is what refresh,
 * back navigation and closing abort.
 */
namespace GarlaRel.ViewModel
{
    using AppService.Component;
    using AppService.Core;
    using AppService.VVM;
    using Dolinay;
    using Helper;
    using IMAPI2.Interop;
    using Manager;
    using Models;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Timers;
    using System.Windows;
    using TS.UI.Presentations;
    using TSCommon;

    /// <summary>
    /// Selection state for both media kinds is kept side by side, and DevMType decides which one
    /// the burn checks and SwitchDeviceInfo use.
    /// </summary>
    public class DeviceMediumViewModel : GarlaRel.ViewModels.BaseViewModel
    {
        /// <summary>
        /// Raises DeviceArrived, DeviceRemoved and QueryRemove; the handlers are attached in
        /// OnActivate and detached in OnDeactivate.
        /// </summary>
        private DriveDetector driveDetector = new DriveDetector();
        private IDeviceManager deviceManager;
        private ILanguageService languageSer;
        /// <summary>
        /// Both lists are replaced by deviceManager.GetDriveInfo through out parameters on each
        /// DeviceChanged run; only cdInfos is copied into a bound collection in this class.
        /// </summary>
        private List<DeviceInfo> usbInfos = new List<DeviceInfo>();
        private List<DeviceInfo> cdInfos = new List<DeviceInfo>();
        private System.Timers.Timer refreshDevTimer = new System.Timers.Timer();
        /// <summary>
        /// Holds the most recently started refresh thread. That thread sets it back to null when it
        /// ends, so OnClosing and BackCommand only see a value while a refresh may still be
        /// running.
        /// </summary>
        private Thread deviceChangedThread;
        /// <summary>
        /// Non-null while a burn check is in progress. BurnCommand starts no new thread until the
        /// current one sets this back to null, which every exit path of that thread does.
        /// </summary>
        private Thread burnCommandThread;
        private AsyncObservableCollection<DeviceInfo> uDiskDeviceMediumListen = new AsyncObservableCollection<DeviceInfo>();
        /// <summary>
        /// DeviceChanged stores the current selections here before the lists are cleared: the CD
        /// drive by deviceName and the USB drive by deviceNum. They are matched again once the
        /// rescan has filled the lists.
        /// </summary>
        private string preSelectedDriveForDvd = string.Empty;
        private int preSelectedDriveNumForUDisk;
        /// <summary>
        /// Serializes refresh threads. When two device events come quickly, their rescans run one
        /// after the other rather than clearing and filling the same collections at the same time.
        /// </summary>
        private object deviceChangeLock = new object();
        /// <summary>
        /// Starts as DM_DISK from the constructor and is switched by UDiskMediumCommand and
        /// CdOrDvdMediumCommand.
        /// </summary>
        private DeviceMediumType devMType;
        private DeviceInfo curSelectedUDiskDevMedium;
        private DeviceInfo curSelectedCdDevMedium;
        private PartitionTypeInfo curSelectedPartitionTypeInfo;
        /// <summary>
        /// Header text built from the language string device_medium_view_header and the ISO's
        /// display name; rebuilt on view load and on each language change.
        /// </summary>
        private string devMTHeaderTip = string.Empty;
        public string DevMTHeaderTip
        {
            get { return this.devMTHeaderTip; }
            set
            {
                this.devMTHeaderTip = value;
                NotifyOfPropertyChange(() => this.DevMTHeaderTip);
            }
        }

        public DeviceMediumType DevMType
        {
            get
            {
                return this.devMType;
            }
            set
            {
                this.devMType = value;
                NotifyOfPropertyChange(() => this.DevMType);
            }
        }

        /// <summary>
        /// Cleared by DeviceChanged on its worker thread and refilled by RefreshDeviceEventHandler,
        /// so it is changed off the UI thread.
        /// </summary>
        private AsyncObservableCollection<DeviceInfo> uDiskDeviceMedium = new AsyncObservableCollection<DeviceInfo>();
        public AsyncObservableCollection<DeviceInfo> UDiskDeviceMedium
        {
            get
            {
                return this.uDiskDeviceMedium;
            }

            set
            {
                this.uDiskDeviceMedium = value;
                NotifyOfPropertyChange(() => this.UDiskDeviceMedium);
            }
        }

        /// <summary>
        /// Restored after each USB rescan by RefreshDeviceEndEventHandler. A null value means no
        /// USB drive, and BurnCommand then reports that instead of going on.
        /// </summary>
        public DeviceInfo CurSelectedUDiskDevMedium
        {
            get
            {
                return this.curSelectedUDiskDevMedium;
            }

            set
            {
                this.curSelectedUDiskDevMedium = value;
                NotifyOfPropertyChange(() => this.CurSelectedUDiskDevMedium);
            }
        }

        /// <summary>
        /// Rebuilt from deviceManager's cdInfos on every DeviceChanged run.
        /// </summary>
        private AsyncObservableCollection<DeviceInfo> cdDeviceMedium = new AsyncObservableCollection<DeviceInfo>();
        public AsyncObservableCollection<DeviceInfo> CdDeviceMedium
        {
            get
            {
                return this.cdDeviceMedium;
            }

            set
            {
                this.cdDeviceMedium = value;
                NotifyOfPropertyChange(() => this.CdDeviceMedium);
            }
        }

        /// <summary>
        /// Restored by deviceName after each rescan, falling back to the first drive, or set to
        /// null when no CD/DVD drive is listed.
        /// </summary>
        public DeviceInfo CurSelectedCdDevMedium
        {
            get
            {
                return this.curSelectedCdDevMedium;
            }

            set
            {
                this.curSelectedCdDevMedium = value;
                NotifyOfPropertyChange(() => this.CurSelectedCdDevMedium);
            }
        }

        /// <summary>
        /// Filled in OnViewLoaded with the model's own PartitionTypeInfo objects, so the names
        /// UpdateGPTMBRText writes on the model also appear on these entries.
        /// </summary>
        private AsyncObservableCollection<PartitionTypeInfo> partitionTypeInfos = new AsyncObservableCollection<PartitionTypeInfo>();
        public AsyncObservableCollection<PartitionTypeInfo> PartitionTypeInfos
        {
            get
            {
                return this.partitionTypeInfos;
            }

            set
            {
                this.partitionTypeInfos = value;
                NotifyOfPropertyChange(() => this.PartitionTypeInfos);
            }
        }

        /// <summary>
        /// Passed to BurnISOModel only for USB targets; the CD/DVD path does not use it.
        /// </summary>
        public PartitionTypeInfo CurSelectedPartitionTypeInfo
        {
            get
            {
                return this.curSelectedPartitionTypeInfo;
            }

            set
            {
                this.curSelectedPartitionTypeInfo = value;
                NotifyOfPropertyChange(() => this.CurSelectedPartitionTypeInfo);
            }
        }

        /// <summary>
        /// Set to false while the burn thread runs its checks and back to true on every exit from
        /// that thread.
        /// </summary>
        private bool burnBtnEnable = true;
        public bool BurnBtnEnable
        {
            get
            {
                return this.burnBtnEnable;
            }
            set
            {
                this.burnBtnEnable = value;
                NotifyOfPropertyChange(() => this.BurnBtnEnable);
            }
        }

        /// <summary>
        /// Both services are fetched from the IoC container once, and USB disk is the default media
        /// kind.
        /// </summary>
        public DeviceMediumViewModel()
        {
            this.devMType = DeviceMediumType.DM_DISK;
            this.languageSer = IoC.Get<ILanguageService>();
            this.deviceManager = IoC.Get<IDeviceManager>();
        }

        public override void OnViewLoaded(IView view)
        {
            base.OnViewLoaded(view);

            // FileInfo only parses the path here. Its Name is the fallback display name: a path
            // ending in \setup.iso gives setup.iso, which is used when DownloadIsoShowName is null
            // or empty.
            FileInfo fi = new FileInfo(DeviceMediumModel.Instance().CurSelectedIsoPath);

            this.DevMTHeaderTip = string.Format(this.GetLanguageString("device_medium_view_header"), (string.IsNullOrEmpty(DeviceMediumModel.Instance().DownloadIsoShowName)) ? fi.Name : DeviceMediumModel.Instance().DownloadIsoShowName);

            this.BurnBtnEnable = true;
            // Partition names are localised on the model's objects before they are copied into
            // PartitionTypeInfos, so the list starts out with names in the current language.
            this.UpdateGPTMBRText();

            // Clearing first keeps entries from an earlier load from piling up when the view is
            // loaded again.
            this.PartitionTypeInfos.Clear();
            // initialization with available partition type info.
            foreach (PartitionTypeInfo partitionInfo in DeviceMediumModel.Instance().partitionTypeInfos)
            {
                PartitionTypeInfos.Add(partitionInfo);
            }

            // Selects the entry whose targetPartitionType matches the model's default. If no
            // default is set or nothing matches, the earlier selection is left unchanged.
            foreach (PartitionTypeInfo info in PartitionTypeInfos)
            {
                if (DeviceMediumModel.Instance().defaultPartitionType != null && info.targetPartitionType == DeviceMediumModel.Instance().defaultPartitionType.targetPartitionType)
                {
                    this.CurSelectedPartitionTypeInfo = info;
                    break;
                }
            }

            if (PartitionTypeInfos != null)
            {
                // Logs the entry count and the selected name, with an empty name when nothing is
                // selected.
                string logMsg = string.Format("PartitionTypeInfos count is {0}, CurSelectedPartitionTypeInfo.partitionTypeName = {1}", PartitionTypeInfos.Count(), this.CurSelectedPartitionTypeInfo != null ? this.CurSelectedPartitionTypeInfo.partitionTypeName : string.Empty);
                LogHelper.WriteLog("OnViewLoaded", logMsg);
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Forgets thread references from an earlier activation so a new burn can start; the
            // threads themselves are not stopped here.
            this.deviceChangedThread = null;
            this.burnCommandThread = null;
            this.burnBtnEnable = true;

            // Removing before adding keeps a single subscription even when the page is activated
            // more than once.
            this.languageSer.LanguageChangedEvent -= this.LanguageSer_LanguageChangedEvent;
            this.languageSer.LanguageChangedEvent += this.LanguageSer_LanguageChangedEvent;

            // Any drive arrival or removal leads to a full rescan through DeviceChanged.
            this.driveDetector.DeviceArrived += new DriveDetectorEventHandler(this.OnDriveArrived);
            this.driveDetector.DeviceRemoved += new DriveDetectorEventHandler(this.OnDriveRemoved);
            this.driveDetector.QueryRemove += new DriveDetectorEventHandler(this.OnQueryRemove);

            // These three events feed the USB list. Begin does nothing, each Refresh call adds one
            // drive, and End restores the selection.
            BurnIsoManager.UDiskBootable.Instance().RefreshDeviceBeginEvent -= RefreshDeviceBeginEventHandler;
            BurnIsoManager.UDiskBootable.Instance().RefreshDeviceBeginEvent += RefreshDeviceBeginEventHandler;
            BurnIsoManager.UDiskBootable.Instance().RefreshDeviceEvent -= RefreshDeviceEventHandler;
            BurnIsoManager.UDiskBootable.Instance().RefreshDeviceEvent += RefreshDeviceEventHandler;
            BurnIsoManager.UDiskBootable.Instance().RefreshDeviceEndEvent -= RefreshDeviceEndEventHandler;
            BurnIsoManager.UDiskBootable.Instance().RefreshDeviceEndEvent += RefreshDeviceEndEventHandler;
            // Runs a first scan so both lists are filled as soon as the page is shown.
            this.DeviceChanged();
        }

        public override void OnDeactivate()
        {
            BurnIsoManager.UDiskBootable.Instance().RefreshDeviceBeginEvent -= RefreshDeviceBeginEventHandler;
            BurnIsoManager.UDiskBootable.Instance().RefreshDeviceEvent -= RefreshDeviceEventHandler;
            BurnIsoManager.UDiskBootable.Instance().RefreshDeviceEndEvent -= RefreshDeviceEndEventHandler;
            // A new delegate for the same instance and method compares equal to the one added in
            // OnActivate, so -= removes that handler.
            this.driveDetector.DeviceArrived -= new DriveDetectorEventHandler(this.OnDriveArrived);
            this.driveDetector.DeviceRemoved -= new DriveDetectorEventHandler(this.OnDriveRemoved);
            this.driveDetector.QueryRemove -= new DriveDetectorEventHandler(this.OnQueryRemove);

            this.languageSer.LanguageChangedEvent -= this.LanguageSer_LanguageChangedEvent;

            base.OnDeactivate();
        }

        /// <summary>
        /// Stops a rescan that is still running so it does not keep changing this view model after
        /// the page closes.
        /// </summary>
        public override void OnClosing(ref bool isCancel)
        {
            if (this.deviceChangedThread != null)
            {
                this.deviceChangedThread.Abort();
            }

            base.OnClosing(ref isCancel);
        }

        public TS.UI.Presentations.RelayCommand BackCommand
        {
            get
            {
                // Aborts both worker threads before going back to the import page, so no dialog or
                // navigation from them arrives after the user has left.
                return new TS.UI.Presentations.RelayCommand(p =>
                {
                    if (this.deviceChangedThread != null)
                    {
                        this.deviceChangedThread.Abort();
                    }

                    if (this.burnCommandThread != null)
                    {
                        this.burnCommandThread.Abort();
                    }

                    if (this._view != null)
                    {
                        NavigationHelper.BrowseBack("/GarlaRel;component/Views/ImportISOView.xaml", this._view.NavigationFrame);
                    }
                });
            }
        }

        public TS.UI.Presentations.RelayCommand BurnCommand
        {
            get
            {
                // Does nothing when the view is missing or when a burn check thread is still set,
                // so a second click during a check starts nothing. The checks run off the UI
                // thread and reach the UI only through DispatcherHelper.CheckInvokeOnUI.
                return new TS.UI.Presentations.RelayCommand(p =>
                {
                    if (this._view != null)
                    {
                        if (this.burnCommandThread == null)
                        {
                            // Checks run in a fixed order, and the first failure shows a message
                            // and returns: ISO file present, ISO content type, target selected,
                            // CD/DVD media state, registration, free space on the download drive,
                            // target size, and finally user confirmation.
                            this.burnCommandThread = new Thread(() =>
                            {
                                try
                                {
                                    // Disabled for the whole run. Each return below first clears
                                    // burnCommandThread and re-enables the button, so the page can
                                    // start another attempt.
                                    this.BurnBtnEnable = false;
                                    this._gAManager.AsynSendGAReport("BurningProcess", "Burn", "burnBtn");

                                    string langTips = string.Empty;
                                    // The ISO may have been moved or deleted since import, so its
                                    // existence is checked again before any device work.
                                    if (!System.IO.File.Exists(DeviceMediumModel.Instance().CurSelectedIsoPath))
                                    {
                                        langTips = this.GetLanguageString("import_iso_page_not_found_downloaded_file");
                                        DispatcherHelper.CheckInvokeOnUI(() =>
                                        {
                                            Controls.OkMessageDialogCustom.ShowMessage(langTips, "", this.GetLanguageString("btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                                        });

                                        this.burnCommandThread = null;
                                        this.BurnBtnEnable = true;
                                        return;
                                    }

                                    // Starts as ED_UNKNOWN, so a detection that yields no known
                                    // type falls into the unknown-ISO branch below.
                                    ENCRYPT_DETECT xorEncrypt = ENCRYPT_DETECT.ED_UNKNOWN;
                                    try
                                    {
                                        xorEncrypt = EncryptionDetectionHelper.IsXOREncryption(DeviceMediumModel.Instance().CurSelectedIsoPath);
                                    }
                                    catch (Exception ex)
                                    {
                                        string logInfo = string.Format("burnCommandThread, call EncryptionDetectionHelper.IsXOREncryption 0x{0:X}, {1}", ex.HResult, ex.Message);
                                        LogHelper.WriteLog("", logInfo);

                                        // Only this HResult gets the
                                        // device_medium_view_iso_is_occupy message. Any other
                                        // detection error ends the attempt with no dialog, leaving
                                        // just the log line above.
                                        if (ex.HResult == -2147024864)
                                        {
                                            string _langTips = this.GetLanguageString("device_medium_view_iso_is_occupy");
                                            DispatcherHelper.CheckInvokeOnUI(() =>
                                            {
                                                Controls.OkMessageDialogCustom.ShowMessage(_langTips, "", "Ok", MessageBoxImage.Exclamation, Application.Current.MainWindow);
                                            });

                                            this.burnCommandThread = null;
                                            this.BurnBtnEnable = true;
                                            return;
                                        }
                                        else
                                        {
                                            this.burnCommandThread = null;
                                            this.BurnBtnEnable = true;
                                            return;
                                        }
                                    }
                                    // An ISO detected as ED_UNENCRYPT_ISO is rejected unless the
                                    // model's HasWinInst flag is set, and an ISO whose type is
                                    // still ED_UNKNOWN is rejected as incomplete.
                                    if (xorEncrypt == ENCRYPT_DETECT.ED_UNENCRYPT_ISO && !DeviceMediumModel.Instance().HasWinInst)
                                    {
                                        this._gAManager.AsynSendGAReport("MirrorBownload", "BeforeDownloadSituation", "NoSupportISO");
                                        string _langTips = this.GetLanguageString("device_medium_view_iso_not_full");
                                        DispatcherHelper.CheckInvokeOnUI(() =>
                                        {
                                            Controls.OkMessageDialogCustom.ShowMessage(_langTips, "", "Ok", MessageBoxImage.Exclamation, Application.Current.MainWindow);
                                        });
                                        this.burnCommandThread = null;
                                        this.BurnBtnEnable = true;
                                        return;
                                    }
                                    else if (xorEncrypt == ENCRYPT_DETECT.ED_UNKNOWN)
                                    {
                                        this._gAManager.AsynSendGAReport("BurningProcess", "BurnSituation", "UnknownISO");
                                        DispatcherHelper.CheckInvokeOnUI(() =>
                                        {
                                            Controls.OkMessageDialogCustom.ShowMessage(this.GetLanguageString("import_iso_page_iso_file_uncomplete"), "", "Ok", MessageBoxImage.Exclamation, Application.Current.MainWindow);
                                        });
                                        this.burnCommandThread = null;
                                        this.BurnBtnEnable = true;
                                        return;
                                    }

                                    CDDVDAttributes cdDvdAttributes = null;

                                    // The media kind is stored in BurnISOModel before the target
                                    // checks, even when a check below then ends the attempt.
                                    BurnISOModel.Instance().CurDevMediumType = DevMType;
                                    // Which selection is checked depends on DevMType; a selection
                                    // of the other kind is ignored.
                                    if (DevMType == DeviceMediumType.DM_DISK && CurSelectedUDiskDevMedium == null)
                                    {
                                        this._gAManager.AsynSendGAReport("BurningProcess", "BurnSituation", "NoRecongizeUSB");
                                        langTips = this.GetLanguageString("burn_iso_view_question_usb_disk");
                                        DispatcherHelper.CheckInvokeOnUI(() =>
                                        {
                                            Controls.OkMessageDialogCustom.ShowMessage(langTips, "", this.GetLanguageString("btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                                        });

                                        this.burnCommandThread = null;
                                        this.BurnBtnEnable = true;
                                        return;
                                    }
                                    else if (DevMType == DeviceMediumType.DM_CD_AND_DVD && CurSelectedCdDevMedium == null)
                                    {
                                        this._gAManager.AsynSendGAReport("BurningProcess", "BurnSituation", "NoRecongizeCD/DVD");
                                        langTips = this.GetLanguageString("burn_iso_view_question_cddvd");
                                        DispatcherHelper.CheckInvokeOnUI(() =>
                                        {
                                            Controls.OkMessageDialogCustom.ShowMessage(langTips, "", this.GetLanguageString("btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                                        });

                                        this.burnCommandThread = null;
                                        this.BurnBtnEnable = true;
                                        return;
                                    }
                                    else if (DevMType == DeviceMediumType.DM_CD_AND_DVD && CurSelectedCdDevMedium != null)
                                    {
                                        try
                                        {
                                            bool terminationRead = false;
                                            Dialogs.ReadCDInfoDialog dlg = null;
                                            // The dialog reads the drive at rootDirectory. Its
                                            // results, terminationReadCdInfo and cdDvdAttributes,
                                            // are read after CheckInvokeOnUI returns, so this
                                            // relies on the callback having run and the modal
                                            // dialog having closed by then.
                                            DispatcherHelper.CheckInvokeOnUI(() =>
                                            {
                                                dlg = new Dialogs.ReadCDInfoDialog(CurSelectedCdDevMedium.rootDirectory);
                                                dlg.Owner = Application.Current.MainWindow;
                                                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                                dlg.ShowDialog();

                                                terminationRead = dlg.terminationReadCdInfo;
                                            });

                                            string logInfo = string.Format("BurnCommand, CurSelectedCdDevMedium.deviceName = {0}", CurSelectedCdDevMedium.deviceName);
                                            LogHelper.WriteLog("", logInfo);

                                            // Set when the dialog's read was ended early; the
                                            // attempt then ends without a message.
                                            if (terminationRead)
                                            {
                                                this.burnCommandThread = null;
                                                this.BurnBtnEnable = true;
                                                return;
                                            }

                                            cdDvdAttributes = dlg.cdDvdAttributes;

                                            // Three media checks follow in order, each with its
                                            // own message: media present, media not read-only, and
                                            // drive ready.
                                            if (cdDvdAttributes == null || !cdDvdAttributes.HasMedia)
                                            {
                                                this._gAManager.AsynSendGAReport("BurningProcess", "BurnSituation", "CD/DVDNoDisc");
                                                this._gAManager.AsynSendGAReport("BurningProcess", "BurnSituation", "CDNoReady");
                                                DispatcherHelper.CheckInvokeOnUI(() =>
                                                {
                                                    Controls.OkMessageDialogCustom.ShowMessage(this.GetLanguageString("device_medium_view_not_found_cd"), "", this.GetLanguageString("btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                                                });
                                                this.burnCommandThread = null;
                                                this.BurnBtnEnable = true;
                                                return;
                                            }

                                            if ((cdDvdAttributes != null) && (cdDvdAttributes.WriteProtectState == IMAPI_MEDIA_WRITE_PROTECT_STATE.IMAPI_WRITEPROTECTED_READ_ONLY_MEDIA))
                                            {   // Indicates that the media in the device is read-only.
                                                this._gAManager.AsynSendGAReport("BurningProcess", "BurnSituation", "CDNoReady");
                                                string langMsg = this.GetLanguageString("burn_iso_view_failed_cd_format");
                                                DispatcherHelper.CheckInvokeOnUI(() =>
                                                {
                                                    Controls.OkMessageDialogCustom.ShowMessage(langMsg, "", this.GetLanguageString("btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                                                });
                                                this.burnCommandThread = null;
                                                this.BurnBtnEnable = true;
                                                return;
                                            }

                                            if (cdDvdAttributes == null || !cdDvdAttributes.IsReady)
                                            {
                                                string langMsg = this.GetLanguageString("burn_iso_view_failed_cd_unprepare");

                                                DispatcherHelper.CheckInvokeOnUI(() =>
                                                {
                                                    Controls.OkMessageDialogCustom.ShowMessage(langMsg, "", this.GetLanguageString("btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                                                });
                                                this.burnCommandThread = null;
                                                this.BurnBtnEnable = true;
                                                return;
                                            }
                                            // Only reports the kind of media. The RW kinds plus
                                            // IMAPI_MEDIA_TYPE_MAX count as rewritable and every
                                            // other kind as write-once; this has no effect on
                                            // whether the burn goes on.
                                            if (cdDvdAttributes != null)
                                            {
                                                switch (cdDvdAttributes.CurrentPhysicalMediaType)
                                                {
                                                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDRW:
                                                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHRW:
                                                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW:
                                                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDRAM:
                                                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_MAX:
                                                        this._gAManager.AsynSendGAReport("BurningProcess", "DriveType", "CD/DVD-RW");
                                                        break;

                                                    default:
                                                        this._gAManager.AsynSendGAReport("BurningProcess", "DriveType", "CD/DVD-R");
                                                        break;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any failure while reading or checking the CD/DVD
                                            // ends the attempt with the same not-ready message
                                            // used for an unready drive.
                                            LogHelper.WriteLog("", string.Format("BurnCommand DM_CD_AND_DVD Exception {0}", ex.Message));

                                            if (cdDvdAttributes != null)
                                            {
                                                cdDvdAttributes.CurrentMediaSize = 0;
                                            }

                                            string langMsg = this.GetLanguageString("burn_iso_view_failed_cd_unprepare");
                                            DispatcherHelper.CheckInvokeOnUI(() =>
                                            {
                                                Controls.OkMessageDialogCustom.ShowMessage(langMsg, "", this.GetLanguageString("btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                                            });
                                            this.burnCommandThread = null;
                                            this.BurnBtnEnable = true;
                                            return;
                                        }
                                    }
                                    else if (DevMType == DeviceMediumType.DM_DISK)
                                    {
                                        this._gAManager.AsynSendGAReport("BurningProcess", "DriveType", "USB-RW");
                                    }

                                    // When the registration check fails, the registration dialog
                                    // is shown and the attempt ends.
                                    if (!DllWrapper.Weblog.AccessLogHelper.Instance().IsRegsitered())
                                    {
                                        this._gAManager.AsynSendGAReport("BurningProcess", "BurnSituation", "UnregisteredPrompt");
                                        DispatcherHelper.CheckInvokeOnUI(() =>
                                        {
                                            Dialogs.RegisterLimitDialog registerLimitDlg = new Dialogs.RegisterLimitDialog();
                                            registerLimitDlg.Owner = Application.Current.MainWindow;
                                            registerLimitDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                            registerLimitDlg.ShowDialog();
                                        });
                                        this.burnCommandThread = null;
                                        this.BurnBtnEnable = true;
                                        return;
                                    }

                                    long hardDiskSpaceSize = 0;
                                    // A 50 MiB margin: 1024 * 1024 * 50 = 52,428,800 bytes, added
                                    // to the ISO length in both space checks below.
                                    long reserveSize = 1024 * 1024 * 50;

                                    string targetDevPath = string.Empty;
                                    FileInfo isoFileInfo = new FileInfo(DeviceMediumModel.Instance().CurSelectedIsoPath);

                                    ConfigItemInfo configInfo = null;
                                    // LoadConfigItemInfo fills configInfo. The root of its
                                    // DownloadPath decides which local drive must hold the ISO
                                    // length plus the margin.
                                    FilePathHelper.GetInstance().LoadConfigItemInfo(ref configInfo);
                                    // For a 4,000,000,000-byte ISO, the download drive needs more
                                    // than 4,052,428,800 bytes free. With DownloadPath
                                    // D:\Downloads, the drive checked is D:\.
                                    if (DiskHelper.GetHardDiskFreeSpace(System.IO.Path.GetPathRoot(configInfo.DownloadPath)) < (isoFileInfo.Length + reserveSize))
                                    {
                                        this._gAManager.AsynSendGAReport("BurningProcess", "BurnSituation", "iSOPathNoEnoughSpace");
                                        langTips = string.Format(this.GetLanguageString("download_iso_page_warn_disk_space"), System.IO.Path.GetPathRoot(configInfo.DownloadPath), System.IO.Path.GetPathRoot(configInfo.DownloadPath), StorageUnitConversionHelper.HumanizeStorageSize((ulong)(isoFileInfo.Length + reserveSize)));

                                        DispatcherHelper.CheckInvokeOnUI(() =>
                                        {
                                            Controls.OkMessageDialogCustom.ShowMessage(langTips, "", "Ok", MessageBoxImage.Exclamation, Application.Current.MainWindow);
                                        });
                                        this.burnCommandThread = null;
                                        this.BurnBtnEnable = true;
                                        return;
                                    }

                                    // For USB, the drive's total size is read from its root
                                    // directory, and a failure leaves 0. The target path is the
                                    // same root.
                                    if (DevMType == DeviceMediumType.DM_DISK)
                                    {
                                        try
                                        {
                                            hardDiskSpaceSize = DiskHelper.GetHardDiskTotalSpace(curSelectedUDiskDevMedium.rootDirectory);
                                        }
                                        catch (Exception ex)
                                        {
                                            LogHelper.WriteLog("", string.Format("BurnCommand, GetHardDiskTotalSpace Exception {0}", ex.Message));
                                            hardDiskSpaceSize = 0;
                                        }
                                        targetDevPath = curSelectedUDiskDevMedium.rootDirectory;
                                    }
                                    else if (DevMType == DeviceMediumType.DM_CD_AND_DVD)
                                    {
                                        // For CD/DVD, the size comes from the attributes the
                                        // dialog read; it stays 0 if there are none.
                                        targetDevPath = curSelectedCdDevMedium.rootDirectory;
                                        if (cdDvdAttributes != null)
                                        {
                                            hardDiskSpaceSize = cdDvdAttributes.CurrentMediaSize;
                                        }
                                    }

                                    string logInfo1 = string.Format("Test Hard Disk Free Space: diskSpaceSize = {0}, fileLength = {1}", StorageUnitConversionHelper.HumanizeStorageSize((ulong)hardDiskSpaceSize), StorageUnitConversionHelper.HumanizeStorageSize((ulong)(isoFileInfo.Length + reserveSize)));
                                    LogHelper.WriteLog("", logInfo1);

                                    // A size of 0 means unknown and skips this check. Example: a
                                    // 4,000,000,000-byte target and a 3,980,000,000-byte ISO need
                                    // 4,032,428,800 bytes, which is more, so the attempt stops.
                                    if (hardDiskSpaceSize != 0 && hardDiskSpaceSize < (isoFileInfo.Length + reserveSize) && DevMType == DeviceMediumType.DM_DISK)
                                    {
                                        this._gAManager.AsynSendGAReport("BurningProcess", "BurnSituation", "NoEnoughUSBSpace");
                                        langTips = string.Format(this.GetLanguageString("burn_iso_view_question_drive_storage_space"), StorageUnitConversionHelper.HumanizeStorageSize((ulong)(isoFileInfo.Length + reserveSize)));
                                        DispatcherHelper.CheckInvokeOnUI(() =>
                                        {
                                            Controls.OkMessageDialogCustom.ShowMessage(langTips, "", this.GetLanguageString("btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                                        });
                                        this.burnCommandThread = null;
                                        this.BurnBtnEnable = true;
                                        return;
                                    }
                                    else if (hardDiskSpaceSize != 0 && hardDiskSpaceSize < (isoFileInfo.Length + reserveSize) && DevMType == DeviceMediumType.DM_CD_AND_DVD)
                                    {
                                        langTips = string.Format(this.GetLanguageString("burn_iso_view_question_drive_storage_space"), StorageUnitConversionHelper.HumanizeStorageSize((ulong)(isoFileInfo.Length + reserveSize)));
                                        DispatcherHelper.CheckInvokeOnUI(() =>
                                        {
                                            Controls.OkMessageDialogCustom.ShowMessage(langTips, "", this.GetLanguageString("btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                                        });

                                        this.burnCommandThread = null;
                                        this.BurnBtnEnable = true;
                                        return;
                                    }

                                    // The confirmation names targetDevPath, the drive root such as
                                    // E:\. Any result but Yes cancels, including bRes staying at
                                    // None.
                                    langTips = string.Format(this.GetLanguageString("burn_iso_view_question_clear_drive_data"), targetDevPath);
                                    TS.UI.Controls.MessageBoxResult bRes = TS.UI.Controls.MessageBoxResult.None;
                                    DispatcherHelper.CheckInvokeOnUI(() =>
                                    {
                                        bRes = Controls.YesNoMessageDialogCustom.ShowMessage(langTips, "", this.GetLanguageString("btn_continue"), this.GetLanguageString("btn_cancel"), MessageBoxImage.Question, Application.Current.MainWindow);
                                    });

                                    if (TS.UI.Controls.MessageBoxResult.Yes != bRes)
                                    {
                                        this._gAManager.AsynSendGAReport("BurningProcess", "BurnSituation", "Cancel");
                                        this._gAManager.AsynSendGAReport("BurningProcess", "BurnSituation", "CancelDeleteData");
                                        this.burnCommandThread = null;
                                        this.BurnBtnEnable = true;
                                        return;
                                    }

                                    // The target is written to BurnISOModel only now, after all
                                    // checks, and the burn page reads it from there. The partition
                                    // type is passed for USB targets only.
                                    if (DevMType == DeviceMediumType.DM_DISK)
                                    {
                                        BurnISOModel.Instance().CurSelectedTargetDev = CurSelectedUDiskDevMedium;
                                        BurnISOModel.Instance().CurSelectedPartitionTypeInfo = CurSelectedPartitionTypeInfo;
                                    }
                                    else if (DevMType == DeviceMediumType.DM_CD_AND_DVD)
                                    {
                                        BurnISOModel.Instance().CurSelectedTargetDev = CurSelectedCdDevMedium;
                                    }

                                    // Without a view, the checks finish without navigating.
                                    if (this._view != null)
                                    {
                                        NavigationHelper.GoToPage("/GarlaRel;component/Views/BurnISOView.xaml", this._view.NavigationFrame);
                                    }

                                    // The success path also clears the thread and re-enables the
                                    // button, so coming back to this page allows another burn.
                                    this.burnCommandThread = null;
                                    this.BurnBtnEnable = true;
                                }
                                catch (ThreadAbortException tex)
                                {
                                    this.burnCommandThread = null;
                                    this.BurnBtnEnable = true;
                                    string logInfo = string.Format("BurnCommandThread Abort {0}", tex.Message);
                                    LogHelper.WriteLog("", logInfo);
                                }
                            });

                            this.burnCommandThread.Start();
                        }
                    }
                });
            }
        }

        public TS.UI.Presentations.RelayCommand UDiskMediumCommand
        {
            get
            {
                return new TS.UI.Presentations.RelayCommand(p =>
                {
                    // Only switches which list and selection the burn checks use; the lists are
                    // not rescanned.
                    this.DevMType = Models.DeviceMediumType.DM_DISK;
                });
            }
        }

        public TS.UI.Presentations.RelayCommand CdOrDvdMediumCommand
        {
            get
            {
                return new TS.UI.Presentations.RelayCommand(p =>
                {
                    this.DevMType = Models.DeviceMediumType.DM_CD_AND_DVD;
                });
            }
        }

        public TS.UI.Presentations.RelayCommand PartitionTypeLinkerCommand
        {
            get
            {
                return new TS.UI.Presentations.RelayCommand(p=>
                    {
                        // Opens the partition-type help link and reports the click.
                        ProductLinkManager.Instance().JumpLink(ProductLinkType.DvdLink_WhatType, "PartitionType");
                        this._gAManager.AsynSendGAReport("BurningProcess", "WhatsPartitionType", "");
                    });
            }
        }

        private void OnDriveArrived(object sender, DriveDetectorEventArgs e)
        {
            // The whole device list is rescanned rather than only the new drive being added.
            this.DeviceChanged();
        }

        private void OnDriveRemoved(object sender, DriveDetectorEventArgs e)
        {
            this.DeviceChanged();
        }

        /// <summary>
        /// Removal queries need no action here; only completed arrivals and removals lead to a
        /// rescan.
        /// </summary>
        private void OnQueryRemove(object sender, DriveDetectorEventArgs e)
        {
        }

        /// <summary>
        /// refresh the medium of usb disk and Cd, dvd drive.
        /// </summary>
        private void DeviceChanged()
        {
            // A device change can invalidate the target a running burn check chose, so that thread
            // is aborted first. The 50 ms sleep gives it time to run its abort handler before the
            // rescan starts.
            if (this.burnCommandThread != null)
            {
                this.burnCommandThread.Abort();
                Thread.Sleep(50);
            }

            // Each call starts a new thread and stores it in the field. A thread still waiting on
            // the lock keeps running even after the field points at a newer one.
            this.deviceChangedThread = new Thread(() =>
                {
                    lock (deviceChangeLock)
                    {
                        try
                        {
                            // Remembered before the lists are cleared, so the matching drive can
                            // be selected again once they are rebuilt.
                            if (this.curSelectedUDiskDevMedium != null)
                            {
                                this.preSelectedDriveNumForUDisk = this.curSelectedUDiskDevMedium.deviceNum;
                            }

                            if (this.curSelectedCdDevMedium != null)
                            {
                                this.preSelectedDriveForDvd = this.curSelectedCdDevMedium.deviceName;
                            }

                            // The USB list is emptied here and refilled by
                            // RefreshDeviceEventHandler as UDiskBootable raises its refresh
                            // events.
                            this.UDiskDeviceMedium.Clear();

                            BurnIsoManager.UDiskBootable.Instance().RefreshDevice();
                            this.deviceManager.GetDriveInfo(out this.usbInfos, out this.cdInfos);

                            this.CdDeviceMedium.Clear();
                            foreach (DeviceInfo info in this.cdInfos)
                            {
                                this.CdDeviceMedium.Add(info);
                            }

                            // Looks for the remembered deviceName. With drives A and B listed and
                            // B remembered, index 1 is selected; if B is gone, A at index 0 is
                            // selected.
                            if (this.CdDeviceMedium.Count() > 0)
                            {
                                bool bIsFind = false;
                                int i = 0;
                                for (; i < cdDeviceMedium.Count(); i++)
                                {
                                    if (this.cdDeviceMedium[i].deviceName == preSelectedDriveForDvd)
                                    {
                                        bIsFind = true;
                                        break;
                                    }
                                }

                                if (bIsFind)
                                {
                                    this.CurSelectedCdDevMedium = CdDeviceMedium[i];
                                }
                                else
                                {
                                    CurSelectedCdDevMedium = CdDeviceMedium[0];
                                }
                            }
                            else
                            {
                                this.CurSelectedCdDevMedium = null;
                            }

                            // Clearing the field marks the refresh as finished, so OnClosing and
                            // BackCommand do not abort a thread that has already ended. A later
                            // refresh that has replaced the field keeps it.
                            Interlocked.CompareExchange(ref this.deviceChangedThread, null, Thread.CurrentThread);
                        }
                        catch (ThreadAbortException tex)
                        {
                            Interlocked.CompareExchange(ref this.deviceChangedThread, null, Thread.CurrentThread);
                            string logInfo = string.Format("DeviceChanged, quit. {0}", tex.Message);
                            LogHelper.WriteLog("", logInfo);
                        }
                    }
                });

            this.deviceChangedThread.Start();
        }

        public void SwitchDeviceInfo(DeviceInfo devInfo)
        {
            // Applies the user's pick to the selection of the current media kind; for any other
            // DevMType, it does nothing.
            if (this.DevMType == DeviceMediumType.DM_DISK)
            {
                this.CurSelectedUDiskDevMedium = devInfo;
            }
            else if (this.DevMType == DeviceMediumType.DM_CD_AND_DVD)
            {
                this.CurSelectedCdDevMedium = devInfo;
            }
        }

        public void SwitchPartitionType(PartitionTypeInfo partitionTypeInfo)
        {
            // Only records the choice; BurnCommand passes it on for USB targets.
            this.CurSelectedPartitionTypeInfo = partitionTypeInfo;
        }

        /// <summary>
        /// Nothing is done when a refresh begins, because DeviceChanged has already cleared the USB
        /// list.
        /// </summary>
        public void RefreshDeviceBeginEventHandler(object sender)
        {
        }

        public void RefreshDeviceEventHandler(object sender, string devName, int devNum)
        {
            // devName must hold the root in parentheses. For "USB Drive (E:)", '(' is at 10 and
            // ')' at 13, so Substring(11, 2) gives "E:" and rootDirectory becomes "E:\".
            int first = devName.IndexOf('(');
            int second = devName.IndexOf(')', first);
            string rootDeviceName = devName.Substring(first + 1, second - first - 1);

            DeviceInfo devInfo = new DeviceInfo();
            devInfo.deviceName = devName;
            devInfo.rootDirectory = rootDeviceName + "\\";
            devInfo.deviceNum = devNum;

            // A drive that matches an existing entry in name, root and number is skipped, so
            // repeated reports do not add duplicate entries.
            bool bIsExisted = false;
            for (int i = 0; i < uDiskDeviceMedium.Count(); i++)
            {
                if (this.uDiskDeviceMedium[i].deviceName == devInfo.deviceName
                    && this.uDiskDeviceMedium[i].rootDirectory == devInfo.rootDirectory
                    && this.uDiskDeviceMedium[i].deviceNum == devInfo.deviceNum)
                {
                    bIsExisted = true;
                    break;
                }
            }

            if (!bIsExisted)
            {
                this.UDiskDeviceMedium.Add(devInfo);
            }
        }

        /// <summary>
        /// Called after a USB refresh finishes. It restores the selection by device number, which
        /// was remembered in DeviceChanged before the list was cleared. If that number is gone, the
        /// first entry is selected. If the list is empty, nothing is selected, so the burn checks see
        /// "no USB drive".
        /// </summary>
        public void RefreshDeviceEndEventHandler(object sender)
        {
            bool bFind = false;
            int i = 0;
            // Matching uses deviceNum only, so a drive keeps its selection even if its displayed
            // name changed.
            for (; i < this.uDiskDeviceMedium.Count(); i++)
            {
                if (this.uDiskDeviceMedium[i].deviceNum == this.preSelectedDriveNumForUDisk)
                {
                    bFind = true;
                    break;
                }
            }

            if (!bFind)
            {
                i = 0;
            }

            if (this.UDiskDeviceMedium.Count() > 0)
            {
                this.CurSelectedUDiskDevMedium = UDiskDeviceMedium[i];
            }
            else
            {
                this.CurSelectedUDiskDevMedium = null;
            }
        }

        private void LanguageSer_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            // Rebuilds the header in the new language, with the same fallback to the file name as
            // OnViewLoaded, and then renames the partition types.
            FileInfo fi = new FileInfo(DeviceMediumModel.Instance().CurSelectedIsoPath);

            this.DevMTHeaderTip = string.Format(this.GetLanguageString("device_medium_view_header"), (string.IsNullOrEmpty(DeviceMediumModel.Instance().DownloadIsoShowName)) ? fi.Name : DeviceMediumModel.Instance().DownloadIsoShowName);
            this.UpdateGPTMBRText();
        }

        private void UpdateGPTMBRText()
        {
            // Renames MBR and GPT entries in place on the shared model, both its default and its
            // list; entries of any other type keep their names. Because PartitionTypeInfos holds
            // the same objects, its entries change too.
            DeviceMediumModel dmModel = DeviceMediumModel.Instance();

            if (dmModel.defaultPartitionType != null)
            {
                if (dmModel.defaultPartitionType.targetPartitionType == TargetPartitionType.TPT_MBR)
                {
                    dmModel.defaultPartitionType.partitionTypeName =
                        this.GetLanguageString("device_medium_view_mbr");
                }
                else if (dmModel.defaultPartitionType.targetPartitionType == TargetPartitionType.TPT_GPT)
                {
                    dmModel.defaultPartitionType.partitionTypeName =
                        this.GetLanguageString("device_medium_view_gpt");
                }
            }

            if (dmModel.partitionTypeInfos != null)
            {
                foreach (PartitionTypeInfo info in dmModel.partitionTypeInfos)
                {
                    if (info.targetPartitionType == TargetPartitionType.TPT_MBR)
                    {
                        info.partitionTypeName = this.GetLanguageString("device_medium_view_mbr");
                    }
                    else if (info.targetPartitionType == TargetPartitionType.TPT_GPT)
                    {
                        info.partitionTypeName = this.GetLanguageString("device_medium_view_gpt");
                    }
                }
            }
        }
    }
}
