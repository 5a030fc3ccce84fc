/*
 * Runs one ISO burn to either a USB disk or a CD/DVD and feeds its progress and messages to the
 * view. OnActivate resets the per-burn fields, subscribes the progress, failure, language and
 * drive-removal handlers, and starts a burn thread. That thread names the burn for reporting,
 * decrypts the image in place when it is detected as XOR-encrypted, then formats and copies
 * through UDiskBootable or extracts and burns through BurnManager. Converter callbacks, copy
 * callbacks and, for discs, a one-second timer all write ProgressValue, blending decryption and
 * burn shares. Closing, the back command and drive removal reach the thread through the
 * stopBurnISOTask flag, StopConvert, FormatStop, CancelBurnDVD and, for discs, Thread.Abort. On
 * failure the thread navigates back to the device page; on success it records the file name in the
 * app config and opens the boot guide page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Timers;
using AppService;
using AppService.Core;
using AppService.VVM;
using TSCommon;
using TS.UI.Controls;
using TS.UI.Presentations;
using GarlaRel.Helper;
using GarlaRel.Manager;
using GarlaRel.Models;
using GarlaRel.Views;
using GarlaRel.Controls;
using BurnIsoManager;
using Dolinay;
using GarlaRel.ViewModels;

namespace GarlaRel.ViewModel
{
    /// <summary>
    /// The fields below are reset in OnActivate for each burn and are read and written both by the
    /// burn thread and by event handlers and timer ticks that run on other threads.
    /// </summary>
    public class BurnISOViewModel : BaseViewModel
    {
        /// <summary>
        /// Decrypts the selected image into a separate file; its ConverterProgressEvent drives
        /// decryptProgress, and StopConvert is the call that closing, the back command, drive
        /// removal and the low-space check use to interrupt decryption.
        /// </summary>
        private FileConverter fileConverter = new FileConverter();

        private Task burnISOTask;
        private CancellationTokenSource burnISOCts;
        private CancellationToken burnISOToken;
        /// <summary>
        /// Runs the whole burn started in OnActivate. For disc burns, OnClosing and OnDriveRemoved
        /// call Abort on it; when that lands inside the BurnDVD try block, the ThreadAbortException
        /// handler there shows a message and navigates back.
        /// </summary>
        private Thread burnISOThread;
        /// <summary>
        /// Filled by LoadConfigItemInfo on the burn thread. DownloadPath decides where the disc
        /// extraction cache lives, and the root of SelectedPath is used in messages and compared
        /// with removed drives in OnDriveRemoved.
        /// </summary>
        private ConfigItemInfo configItemInfoObj;

        /// <summary>
        /// Set to BIS_BURNNING in OnActivate; OnClosing and BackCommand ask for confirmation only
        /// while it holds that value.
        /// </summary>
        private BURN_ISO_STATUS burnISOStatus = BURN_ISO_STATUS.BIS_UNKNOWN;
        /// <summary>
        /// Decryption percentage from 0 to 100, raised only when the converter reports a larger
        /// value, so it never moves backwards during one burn.
        /// </summary>
        private float decryptProgress = 0.0f;
        /// <summary>
        /// Share of the bar given to decryption. With 0.1, 50% decrypted shows as 5, and burn
        /// progress fills the remaining 0.9 of the bar.
        /// </summary>
        private float decryptProgressRate = 0.1f;
        /// <summary>
        /// Burn percentage: for USB it comes from UDiskBootable copy callbacks; for discs it is an
        /// estimate that each timer tick increases by progressStep.
        /// </summary>
        private float burnProgress = 0.0f;
        /// <summary>
        /// Size in bytes of the encrypted image, used by both space checks to estimate how much the
        /// rest of decryption still needs.
        /// </summary>
        private long encryptionISOLength = 0;
        /// <summary>
        /// Last stage BurnManager reported during BurnDVD. BPF_UNKNOWN means no stage has been
        /// reported yet; OnClosing only starts a disc cancel when a stage is known, OnDriveRemoved
        /// picks its action by it, and the timer caps the bar per stage.
        /// </summary>
        private BURN_PROGRESS_FLAG burnCDProgressFlag = BURN_PROGRESS_FLAG.BPF_UNKNOWN;
        /// <summary>
        /// Amount each disc timer tick adds to burnProgress; BurnProgressCDFlagEventHandler
        /// recomputes it when burning starts so the estimate reaches about 98 as writing ends.
        /// </summary>
        private float progressStep = 0.1f;
        private ERROR_CODE formatErrorCode;
        private System.Timers.Timer progressTimer;
        /// <summary>
        /// Folder beside the image that holds the decrypted copy. It stays empty until an encrypted
        /// .iso is found, which also turns off the free-space check in the converter handler; it is
        /// deleted at ISO_BURN_RETURN and by the close cancel thread.
        /// </summary>
        private string decryptDirPath = string.Empty;
        /// <summary>
        /// Temp folder under DownloadPath where BurnDVD extracts the image; it is recreated empty
        /// before each disc burn and deleted in the disc branch's finally block.
        /// </summary>
        private string unZipISOCacheDirPath = string.Empty;
        private AppConfigHelper AppConfigObj;
        private AppService.Component.ILanguageService languageSer;
        private bool flagExistEncryptedIsoFile = false;
        /// <summary>
        /// Set true just before burning starts; a copy callback with progress -1 clears it, which
        /// makes an otherwise unmatched format failure show the file-not-exist message.
        /// </summary>
        private bool flagExistBurningIsoFile = false;
        /// <summary>
        /// Raises DeviceRemoved when a drive disappears; OnDriveRemoved uses it to stop CD/DVD
        /// burns whose target or source drive went away.
        /// </summary>
        private DriveDetector driveDetector = new DriveDetector();
        private Thread cancelBurnDvdThread;
        /// <summary>
        /// Each drive-removal event starts its own thread; this lock makes their cancellation logic
        /// run one after another instead of overlapping.
        /// </summary>
        private object cancelBurnDvdThreadLock = new object();
        /// <summary>
        /// Cancel request that the burn thread reads after decryption. Closing, the back command,
        /// drive removal and the converter handler (low space or a -1 progress) set it, mostly by
        /// writing the field directly without change notification.
        /// </summary>
        private bool stopBurnISOTask;
        /// <summary>
        /// USB disk or CD/DVD target, copied from BurnISOModel in OnActivate; it selects the burn
        /// branch and which cancel calls closing, back and drive removal make.
        /// </summary>
        private DeviceMediumType curDevMType = DeviceMediumType.DM_UNKNOWN;

        /// <summary>
        /// Opens the app config helper used later to record a successful burn, and resolves the
        /// language service for localized strings and language-change events.
        /// </summary>
        public BurnISOViewModel()
        {
            this.AppConfigObj = new AppConfigHelper("GarlaRel.exe.config");
            this.languageSer = IoC.Get<AppService.Component.ILanguageService>();
        }

        /// <summary>
        /// Sets back-button visibility from the current medium: hidden for CD/DVD and visible for
        /// USB; any other medium type leaves the visibility unchanged. The wait tip shown here is
        /// swapped for the cancelling tip by the back command.
        /// </summary>
        public override void OnViewLoaded(IView view)
        {
            base.OnViewLoaded(view);

            this.BackBtnEnable = true;
            this.StopBurnISOTask = false;
            if (CurDevMType == DeviceMediumType.DM_CD_AND_DVD)
            {
                this.BackBtnShow = Visibility.Collapsed;
            }
            else if (curDevMType == DeviceMediumType.DM_DISK)
            {
                this.BackBtnShow = Visibility.Visible;
            }

            // LanguageSer_LanguageChangedEvent re-selects between this text and the cancelling
            // text whenever the language changes.
            this.BurnProgressTips = GetLanguageString("burn_iso_view_wait");
        }

        /// <summary>
        /// Resets every per-burn value so a second burn in the same view model starts from zero,
        /// subscribes handlers, then starts the burn thread and returns without waiting for it.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();

            ProgressValue = 0.0f;
            decryptProgress = 0.0f;
            burnProgress = 0.0f;
            burnCDProgressFlag = BURN_PROGRESS_FLAG.BPF_UNKNOWN;
            progressStep = 0.1f;
            encryptionISOLength = 0;
            stopBurnISOTask = false;
            // The backing fields are written directly here, so the view gets no change
            // notification for these two until the properties are next assigned.
            backBtnShow = Visibility.Visible;
            backBtnEnable = true;
            flagExistEncryptedIsoFile = false;
            flagExistBurningIsoFile = false;
            cancelBurnDvdThread = null;

            // CurDevMType must be set before the thread starts, because the thread, OnClosing,
            // BackCommand and OnDriveRemoved all branch on it.
            CurDevMType = BurnISOModel.Instance().CurDevMediumType;
            burnISOStatus = BURN_ISO_STATUS.BIS_BURNNING;

            if (this.fileConverter != null)
            {
                // Added without a prior remove; OnDeactivate is where this subscription is taken
                // off again.
                this.fileConverter.ConverterProgressEvent += ConverterFileProgressEventHandler;
            }

            // Removing before adding keeps at most one subscription from this instance on the
            // UDiskBootable singleton, even when the view is activated more than once.
            UDiskBootable.Instance().BurnIsoProgressEvent -= BurnIsoProgressEventHandler;
            UDiskBootable.Instance().BurnIsoProgressEvent += BurnIsoProgressEventHandler;
            UDiskBootable.Instance().BurnIsoFailedEvent -= BurnIsoFailedEventHandler;
            UDiskBootable.Instance().BurnIsoFailedEvent += BurnIsoFailedEventHandler;
            languageSer.LanguageChangedEvent -= LanguageSer_LanguageChangedEvent;
            languageSer.LanguageChangedEvent += LanguageSer_LanguageChangedEvent;
            // Drive removal is watched for the whole activation, but OnDriveRemoved only acts for
            // CD/DVD burns.
            driveDetector.DeviceRemoved -= OnDriveRemoved;
            driveDetector.DeviceRemoved += OnDriveRemoved;

            // Failures set uiResult to 0 and reach ISO_BURN_RETURN by goto or by falling through,
            // where the decrypt folder is removed and the view returns to the device page; only a
            // thread abort during BurnDVD ends the thread before that label.
            burnISOThread = new Thread(() =>
            {
                // 1 means success. A USB burn sets it after FormatStart returns 0; a disc burn
                // takes BurnDVD's return directly, so it succeeds only when that return equals 1.
                uint uiResult = 0;
                string targetFilePath = string.Empty;
                string isoName = string.Empty;

                if (CurDevMType == DeviceMediumType.DM_DISK)
                {
                    BackBtnShow = Visibility.Visible;
                }
                else if(CurDevMType == DeviceMediumType.DM_CD_AND_DVD)
                {
                    BackBtnShow = Visibility.Collapsed;
                }

                LogHelper.WriteLog("", "BurningProcess:BeginBurn.");
                // Errors while building the report name, such as an invalid selected path, are
                // only logged; the burn continues with whatever isoName holds at that point.
                try
                {
                    // The display name of a download is preferred; otherwise the file name of the
                    // selected path is used.
                    string showName = string.Empty;
                    if(string.IsNullOrEmpty(DeviceMediumModel.Instance().DownloadIsoShowName))
                    {
                        FileInfo isoFile = new FileInfo(DeviceMediumModel.Instance().CurSelectedIsoPath);
                        showName = isoFile.Name;
                    }
                    else
                    {
                        showName = DeviceMediumModel.Instance().DownloadIsoShowName;
                    }
                    // The name is cut before the first ".iso", then tagged with partition scheme
                    // and medium. Example: "demo.iso" on a GPT USB disk gives "demo_GPT_USB", on
                    // disc "demo_CD/DVD". IndexOf is case-sensitive, so "demo.ISO" keeps its
                    // extension, and a name starting with ".iso" is kept whole because index 0
                    // fails the check.
                    int index = showName.IndexOf(".iso");
                    if (index > 0)
                    {
                        isoName = showName.Substring(0, index);
                    }
                    else
                    {
                        isoName = showName;
                    }

                    if (CurDevMType == DeviceMediumType.DM_DISK)
                    {
                        if (BurnISOModel.Instance().CurSelectedPartitionTypeInfo.targetPartitionType == TargetPartitionType.TPT_MBR)
                        {
                            isoName += "_MBR";
                        }
                        else if (BurnISOModel.Instance().CurSelectedPartitionTypeInfo.targetPartitionType == TargetPartitionType.TPT_GPT)
                        {
                            isoName += "_GPT";
                        }
                        isoName += "_USB";
                    }
                    else if (CurDevMType == DeviceMediumType.DM_CD_AND_DVD)
                    {
                        isoName += "_CD/DVD";
                    }

                    _gAManager.AsynSendGAReport("BurningProcess", "BeginBurn", isoName);

                    string message = string.Format("BurningProcess， BeginBurn {0}", isoName);
                    LogHelper.WriteLog("", message);
                }
                catch (Exception ex)
                {
                    string message = string.Format("BurningProcess:BeginBurn {0}", ex.Message);
                    LogHelper.WriteLog("", message);
                }

                // Loads the configured paths into configItemInfoObj before the disc branch and the
                // drive-removal handler read DownloadPath and SelectedPath.
                FilePathHelper.GetInstance().LoadConfigItemInfo(ref this.configItemInfoObj);


                //check and unencrypt iso file.
                ENCRYPT_DETECT eResult = ENCRYPT_DETECT.ED_UNKNOWN;
                try
                {
                    // A detection exception ends the burn. One specific HResult gets its own
                    // report and the "image in use" message; any other exception is only logged
                    // before the jump.
                    eResult = EncryptionDetectionHelper.IsXOREncryption(DeviceMediumModel.Instance().CurSelectedIsoPath);

                }
                catch (Exception ex)
                {
                    string message = string.Format("burnISOTask, call EncryptionDetectionHelper.IsXOREncryption 0x{0:X}, {1}", ex.HResult, ex.Message);
                    LogHelper.WriteLog("", message);

                    if (ex.HResult == -2147024864)
                    {
                        _gAManager.AsynSendGAReport("BurningProcess", "BurnSituation", "ISOIsUsed");
                        string langTips = GetLanguageString("device_medium_view_iso_is_occupy");
                        DispatcherHelper.CheckInvokeOnUI(() =>
                        {
                            OkMessageDialogCustom.ShowMessage(langTips, "", "Ok", MessageBoxImage.Warning, Application.Current.MainWindow);
                        });
                        uiResult = 0;
                        goto ISO_BURN_RETURN;
                    }

                    uiResult = 0;
                    goto ISO_BURN_RETURN;
                }

                // Encrypted images are decrypted into a DecryptFile folder beside the source, and
                // a complete result is moved over the source, so the burn reads plain data from
                // the original path.
                if (eResult == ENCRYPT_DETECT.ED_ENCRYPT_ISO)
                {
                    flagExistEncryptedIsoFile = true;
                    LogHelper.WriteLog("", "BurningProcess:unEncrypt.");
                    FileInfo isoFile = new FileInfo(DeviceMediumModel.Instance().CurSelectedIsoPath);
                    string sourceFileExtension = isoFile.Extension;
                    string ext = ".iso";
                    string decryptFilePath = string.Empty;
                    // One MiB; the check below needs the image size plus 50 MiB free on the source
                    // drive. Example: a 4,000 MiB image needs more than 4,050 MiB free, otherwise
                    // the no-space message shows the needed size.
                    long asideSpaceSize = 1048576;

                    this.encryptionISOLength = isoFile.Length;
                    // Free space is measured on the root of the image's own drive, because the
                    // decrypted copy is written next to the image.
                    long notUsedSpaceSize = DiskHelper.GetSpecifyDirectoryFreeSpace(Path.GetPathRoot(DeviceMediumModel.Instance().CurSelectedIsoPath));
                    try
                    {
                        if (isoFile.Length + (asideSpaceSize * 50) > notUsedSpaceSize)
                        {
                            _gAManager.AsynSendGAReport("BurningProcess", "BurnFailed", "EncryptNoEnoughSpace");
                            DispatcherHelper.CheckInvokeOnUI(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(string.Format(GetLanguageString("burn_iso_view_failed_no_enough_storage_space"), Path.GetPathRoot(DeviceMediumModel.Instance().CurSelectedIsoPath), Path.GetPathRoot(DeviceMediumModel.Instance().CurSelectedIsoPath), StorageUnitConversionHelper.HumanizeStorageSize((ulong)(isoFile.Length + asideSpaceSize * 50))),
                                                                                "", GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                            });
                            uiResult = 0;
                            goto ISO_BURN_RETURN;
                        }
                    }
                    catch(Exception ex)
                    {
                        LogHelper.WriteLog("", string.Format("encrypt space judgment Exception: {0}", ex.Message));
                        uiResult = 0;
                        goto ISO_BURN_RETURN;
                    }

                    // A decrypt path is built only for files with the ".iso" extension, in any
                    // case. Any other extension leaves the path empty, and the check below then
                    // returns.
                    if (ext.Equals(sourceFileExtension, StringComparison.OrdinalIgnoreCase))
                    {
                        DirectoryInfo directory = Directory.GetParent(DeviceMediumModel.Instance().CurSelectedIsoPath);
                        decryptDirPath = Path.Combine(directory.FullName, "DecryptFile");
                        decryptFilePath = Path.Combine(decryptDirPath, isoFile.Name);
                        try
                        {
                            // A failure to create the folder is only logged, and the flow still
                            // goes on to the conversion.
                            if (!Directory.Exists(decryptDirPath)) Directory.CreateDirectory(decryptDirPath);
                        }
                        catch (Exception exp)
                        {
                            LogHelper.WriteLog("", string.Format("burnISOTask Exception, failed to Created decryptDirPath. {0}", exp.Message));
                        }
                    }

                    if (string.IsNullOrEmpty(decryptFilePath))
                    {
                        LogHelper.WriteLog("", "burnISOTask, decryptFilePath is empty.");
                        uiResult = 0;
                        goto ISO_BURN_RETURN;
                    }

                    try
                    {
                        // The steps after this call treat the conversion as finished; progress
                        // meanwhile arrives on ConverterFileProgressEventHandler, which can set
                        // stopBurnISOTask and call StopConvert.
                        this.fileConverter.Convert(DeviceMediumModel.Instance().CurSelectedIsoPath, decryptFilePath);
                        LogHelper.WriteLog("", "fileConverter.Convert End!");

                        DriveInfo driverInfo = new DriveInfo(Path.GetPathRoot(DeviceMediumModel.Instance().CurSelectedIsoPath));
                        // Waits 4 s when the source root reports NoRootDirectory and 1 s
                        // otherwise; if the source file is gone after the wait, the burn stops
                        // with the file-not-exist message.
                        if (driverInfo.DriveType == DriveType.NoRootDirectory)
                        {
                            Thread.Sleep(4000);
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }

                        if (!File.Exists(DeviceMediumModel.Instance().CurSelectedIsoPath))
                        {
                            DispatcherHelper.CheckInvokeOnUI(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_decryted_file_not_exist"), "",
                                                                      GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                            });
                            uiResult = 0;
                            goto ISO_BURN_RETURN;
                        }

                        // A cancel requested during decryption, by close, back, low space or a -1
                        // progress, is first acted on here, with a try-again message.
                        if (this.stopBurnISOTask)
                        {
                            _gAManager.AsynSendGAReport("BurningProcess", "BurnFailed", "OtherFaile");
                            DispatcherHelper.CheckInvokeOnUI(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_failed_try_again"), "",
                                                        GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                                return;
                            });
                            uiResult = 0;
                            goto ISO_BURN_RETURN;
                        }

                        // The decrypted file replaces the source only when it is at least as long
                        // as the encrypted one. Example: a 700 MB source with a 700 MB output is
                        // moved over the source; a 400 MB output fails the burn.
                        if (File.Exists(decryptFilePath))
                        {
                            FileInfo decryptFileInfo = new FileInfo(decryptFilePath);
                            if (decryptFileInfo.Length >= isoFile.Length)
                            {
                                DeleteFileHelper.DeleteFile(DeviceMediumModel.Instance().CurSelectedIsoPath);
                                File.Move(decryptFilePath, DeviceMediumModel.Instance().CurSelectedIsoPath);
                                // From here targetFilePath is the original path, which now holds
                                // the decrypted data.
                                decryptFilePath = DeviceMediumModel.Instance().CurSelectedIsoPath;
                                goto DECRYPT_DONE;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(decryptDirPath)) goto DECRYPT_DONE;
                                // A short output always fails the burn; this check only decides
                                // whether a disk-space warning is shown first. Example: a 4,000 MB
                                // image at 60% still needs 1,600 MB; with 1,500 MB free the 1,450
                                // MB margin is too small, so the warning appears.
                                long freeSpace = DiskHelper.GetHardDiskFreeSpace(Path.GetPathRoot(decryptDirPath));
                                string rootPath = Path.GetPathRoot(decryptDirPath);
                                if (this.encryptionISOLength * (100.0f - this.decryptProgress) / 100 > (freeSpace - 50L * 1048576))
                                {
                                    DispatcherHelper.CheckInvokeOnUI(() =>
                                    {
                                        OkMessageDialogCustom.ShowMessage(string.Format(GetLanguageString("download_iso_page_warn_disk_space"), rootPath, rootPath, StorageUnitConversionHelper.HumanizeStorageSize((ulong)freeSpace)), "",
                                                                      GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                                    });
                                }
                            }
                            uiResult = 0;
                            goto ISO_BURN_RETURN;
                        }
                        else
                        {
                            DispatcherHelper.CheckInvokeOnUI(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_decryted_file_not_exist"), "",
                                                                      GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                            });
                            uiResult = 0;
                            goto ISO_BURN_RETURN;
                        }

                    // Both gotos land here; if an exception skips this line, targetFilePath stays
                    // empty.
                    DECRYPT_DONE:
                        targetFilePath = decryptFilePath;
                    }
                    catch (Exception exp)
                    {
                        // A conversion or move exception is only logged. targetFilePath stays
                        // empty, so if the checks below pass, File.Exists on the empty path fails
                        // and the burn stops with the file-not-exist message.
                        LogHelper.WriteLog("", string.Format("burnISOTask decrypt,failed to fileConverter, {0}", exp.Message));
                    }


                    // Second cancel check, which also runs after an exception above, as long as
                    // the source file is still present.
                    if (File.Exists(DeviceMediumModel.Instance().CurSelectedIsoPath))
                    {
                        if (this.stopBurnISOTask)
                        {
                            _gAManager.AsynSendGAReport("BurningProcess", "BurnFailed", "OtherFaile");
                            DispatcherHelper.CheckInvokeOnUI(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_failed_try_again"), "",
                                                        GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                                return;
                            });
                            uiResult = 0;
                            goto ISO_BURN_RETURN;
                        }
                    }
                    else
                    {
                        DispatcherHelper.CheckInvokeOnUI(() =>
                        {
                            OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_decryted_file_not_exist"), "",
                                                                  GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                        });
                        uiResult = 0;
                        goto ISO_BURN_RETURN;
                    }

                }
                else if (eResult == ENCRYPT_DETECT.ED_UNENCRYPT_ISO)
                {
                    // Unencrypted and undetermined results both burn the selected file directly,
                    // with no decryption step and no decrypt folder to clean up.
                    targetFilePath = DeviceMediumModel.Instance().CurSelectedIsoPath;
                    flagExistEncryptedIsoFile = false;
                }
                else if (eResult == ENCRYPT_DETECT.ED_UNKNOWN)
                {
                    targetFilePath = DeviceMediumModel.Instance().CurSelectedIsoPath;
                    flagExistEncryptedIsoFile = false;
                }

                // Common gate for every branch: an empty or missing target ends the burn with a
                // report and the file-not-exist message.
                if (!File.Exists(targetFilePath))
                {
                    flagExistBurningIsoFile = false;
                    _gAManager.AsynSendGAReport("BurningProcess", "BurnFailed", "NoExistISO");
                    DispatcherHelper.CheckInvokeOnUI(() =>
                    {
                        OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_decryted_file_not_exist"), "",
                                                              "Ok", MessageBoxImage.Warning, Application.Current.MainWindow);
                    });
                    uiResult = 0;
                    goto ISO_BURN_RETURN;
                }

                // When the shared model has no Windows-installer flag yet, the image is scanned
                // here so ScanIsoEventHandler can fill IsMismatchSize and HasWinInst; the handler
                // is detached right after, so the second scan in the USB path does not update the
                // model again.
                if (!DeviceMediumModel.Instance().HasWinInst)
                {
                    UDiskBootable.Instance().ScanIsoEvent -= ScanIsoEventHandler;
                    UDiskBootable.Instance().ScanIsoEvent += ScanIsoEventHandler;
                    UDiskBootable.Instance().UpdateParamOptionsByScan(targetFilePath);
                    UDiskBootable.Instance().ScanIsoEvent -= ScanIsoEventHandler;
                }

                // Marks that a file is going to be burned; BurnIsoProgressEventHandler clears it
                // if a copy callback reports -1.
                flagExistBurningIsoFile = true;
                //one. burn U disk bootable.
                if (CurDevMType == DeviceMediumType.DM_DISK)
                {
                    try
                    {
                        //1. init default params options
                        UDiskBootable.Instance().InitDefaultParamOptins();
                        // Captured before formatting and used afterwards to look for empty folders
                        // on the written device.
                        string rootDirectory = BurnISOModel.Instance().CurSelectedTargetDev.rootDirectory;
                        //register device to upops, will update options, mustn't be empty new param options.
                        UDiskBootable.Instance().UpdateParamOptionsByDevice(BurnISOModel.Instance().CurSelectedTargetDev.deviceName);

                        //2. update U disk bootable option about iso
                        if (UDiskBootable.Instance().UpdateParamOptionsByScan(targetFilePath) > 0)
                        {
                            _gAManager.AsynSendGAReport("BurningProcess", "BurnSituation", "UnknownISO");
                            DispatcherHelper.CheckInvokeOnUI(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_failed_not_full"), "",
                                                              "Ok", MessageBoxImage.Warning, Application.Current.MainWindow);
                            });
                            uiResult = 0;
                            goto ISO_BURN_RETURN;
                        }

                        //3. update U disk bootable option about partition scheme
                        UDiskBootable.Instance().UpdateParamOptionsByPartitionScheme((int)BurnISOModel.Instance().CurSelectedPartitionTypeInfo.targetPartitionType);

                        //4. begin burn, format and copy file
                        if (UDiskBootable.Instance().IsReadyForFormat())
                        {
                            //5. format
                            ulong uret = UDiskBootable.Instance().FormatStart();
                            // FormatStart returns 0 on success; any other value is an error code
                            // that the mask checks below translate into a message.
                            if (0 == uret)
                            {
                                uiResult = 1; //format successed.
                            }
                            else
                            {
                                uiResult = 0;
                            }

                            if (1 != uiResult)
                            {
                                Thread.Sleep(1000);//leave for burn iso call back to update UI data
                                // The error code is tested against bit masks in a fixed order, and
                                // the first mask whose bits are all set picks the message. A code
                                // that covers several masks therefore gets the earliest one's
                                // message, and a code matching none falls to the file-flag check
                                // and then the generic try-again text.
                                if ((uret & 4623) == 4623)
                                {
                                    _gAManager.AsynSendGAReport("BurningProcess", "BurnFailed", "OtherFaile");
                                    DispatcherHelper.CheckInvokeOnUI(() =>
                                    {
                                        OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_failed_try_again"), "",
                                                                          GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                                    });
                                }
                                else if ((uret & 110) == 110 ||
                                         (uret & 4619) == 4619 ||
                                         (uret & 5) == 5 ||
                                         (uret & 1105) == 1105 ||
                                         (uret & 1173) == 1173 ||
                                         (uret & 4620) == 4620 ||
                                         (uret & 29) == 29)
                                {
                                    _gAManager.AsynSendGAReport("BurningProcess", "BurnFailed", "FormatFailed");
                                    DispatcherHelper.CheckInvokeOnUI(() =>
                                    {
                                        OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_failed_format"), "",
                                                                          GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                                    });
                                }
                                else if ((uret & 19) == 19)
                                {
                                    _gAManager.AsynSendGAReport("BurningProcess", "BurnFailed", "DiscNoWrite");
                                    string langTips = GetLanguageString("burn_iso_view_write_protect");
                                    DispatcherHelper.CheckInvokeOnUI(() =>
                                    {
                                        OkMessageDialogCustom.ShowMessage(langTips, "",
                                                                          GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                                    });
                                }
                                else if ((uret & 2404) == 2404)
                                {
                                    string langTips = GetLanguageString("burn_iso_view_failed_udisk_used_by_another");
                                    DispatcherHelper.CheckInvokeOnUI(() =>
                                    {
                                        OkMessageDialogCustom.ShowMessage(langTips, "",
                                                                          GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                                    });
                                }
                                else if (!flagExistBurningIsoFile)
                                {
                                    DispatcherHelper.CheckInvokeOnUI(() =>
                                    {
                                        OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_decryted_file_not_exist"), "",
                                                                          GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                                    });
                                }
                                else
                                {
                                    _gAManager.AsynSendGAReport("BurningProcess", "BurnFailed", "OtherFaile");
                                    DispatcherHelper.CheckInvokeOnUI(() =>
                                    {
                                        OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_failed_try_again"), "",
                                                                          GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                                    });
                                }

                                // Every format failure leaves here after its message, with
                                // uiResult still 0.
                                goto ISO_BURN_RETURN;
                            }
                            else//1 == uiResult, format successed.
                            {
                                //Test if the selected device has any folder.
                                if (1 == uiResult && EncryptionDetectionHelper.HasEmptyFolder(rootDirectory))
                                {
                                    // Empty folders on the device only add a report; the burn
                                    // still counts as successful and continues to the success
                                    // steps.
                                    _gAManager.AsynSendGAReport("BurningProcess", "BurnFailed", "NoFullISO");
                                }
                            }
                        }
                        else
                        {
                            // The device was not ready for formatting: a partition error is shown
                            // and uiResult 0 lets the flow fall through to ISO_BURN_RETURN.
                            DispatcherHelper.CheckInvokeOnUI(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_failed_error_partition"), "",
                                                                  GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                            });
                            uiResult = 0; //format failed.
                        }
                    }
                    catch (Exception exp)
                    {
                        // Any exception in the USB steps, including from the scan or FormatStart,
                        // logs, reports a generic failure and leaves uiResult at 0.
                        LogHelper.WriteLog("", string.Format("BurnIsoTask DM_DISK, failed to burn u disk bootable! {0}", exp.Message));
                        _gAManager.AsynSendGAReport("BurningProcess", "BurnFailed", "OtherFaile");
                        DispatcherHelper.CheckInvokeOnUI(() =>
                        {
                            OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_failed_try_again"), "",
                                                                  GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                        });
                        uiResult = 0;
                    }
                }
                //two. burn CD/DVD bootable.
                else if (CurDevMType == DeviceMediumType.DM_CD_AND_DVD)
                {
                    //1. unzip ISO to cache directory in local.
                    LogHelper.WriteLog("", "BurningProcess: unZip.");
                    try
                    {
                        // The estimate timer starts before extraction. Each second it adds
                        // progressStep to burnProgress and raises the bar within the cap for the
                        // current stage, up to 99; if setup below fails, KillTimer stops it again.
                        InitTimer(1000, 99, progressStep);

                        // Any leftover Temp folder is deleted first so BurnDVD extracts into an
                        // empty cache.
                        unZipISOCacheDirPath = Path.Combine(configItemInfoObj.DownloadPath, "Temp");
                        if (Directory.Exists(unZipISOCacheDirPath))
                        {
                            DeleteFileHelper.DeleteFolder(unZipISOCacheDirPath);
                        }
                        Directory.CreateDirectory(unZipISOCacheDirPath);

                        string message = string.Format("unZip path {0}", unZipISOCacheDirPath);
                        LogHelper.WriteLog("", message);
                    }
                    catch (Exception)
                    {
                        string message = string.Format("BurnIsoTask DM_CD_AND_DVD Exception, failed to created {0}.", unZipISOCacheDirPath);
                        LogHelper.WriteLog("", message);

                        KillTimer();
                        uiResult = 0;
                        DispatcherHelper.CheckInvokeOnUI(() =>
                        {
                            OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_failed_try_again"), "",
                                                              GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                        });

                        goto ISO_BURN_RETURN;
                    }

                    //2. burn CDorDVD. if burn dvd exsit cache directory, will delete it!
                    string rootDir = string.Empty;
                    try
                    {
                        LogHelper.WriteLog("", "BurningProcess: burnCD.");
                        rootDir = BurnISOModel.Instance().CurSelectedTargetDev.rootDirectory;

                        BurnManager.GetInstance().BurnProgressEvent -= BurnProgressCDFlagEventHandler;
                        BurnManager.GetInstance().BurnProgressEvent += BurnProgressCDFlagEventHandler;
                        // The first two characters of the target root give the drive letter and
                        // colon, so "E:\" becomes "E:". BurnDVD extracts into the cache and writes
                        // the disc, and its return is matched against the BurnManager codes below.
                        uiResult = BurnManager.GetInstance().BurnDVD(rootDir.Substring(0, 2), targetFilePath, unZipISOCacheDirPath);
                        // The flag handler is attached only for the duration of BurnDVD (finally
                        // detaches it too when BurnDVD throws or the thread is aborted). The flag
                        // it sets decides whether closing or drive removal cancel the DVD burn.
                        BurnManager.GetInstance().BurnProgressEvent -= BurnProgressCDFlagEventHandler;

                        // The timer stops as soon as BurnDVD returns, so the estimate does not
                        // keep moving while the result is handled.
                        KillTimer();


                        // Return codes are compared in order and the first match picks the
                        // message; a value equal to BurnSucceeded shows nothing here.
                        if (unchecked((uint)CdDvdDriver.E_IMAPI_RECORDER_MEDIA_NO_MEDIA) == uiResult)
                        {
                            string langTips = GetLanguageString("burn_iso_view_failed_cd_exception");
                            DispatcherHelper.CheckInvokeOnUI(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(langTips, "",
                                                                  GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                            });
                        }
                        else if (BurnManager.DiscNotWritable == uiResult)
                        {
                            _gAManager.AsynSendGAReport("BurningProcess", "BurnFailed", "FormatFailed");
                            string langTips = GetLanguageString("burn_iso_view_failed_cd_format");
                            DispatcherHelper.CheckInvokeOnUI(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(langTips, "",
                                                                  GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                            });
                        }
                        else if (BurnManager.ExtractionIncomplete == uiResult)
                        {
                            DispatcherHelper.CheckInvokeOnUI(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_failed_not_full"), "",
                                                              "Ok", MessageBoxImage.Warning, Application.Current.MainWindow);
                            });

                        }
                        else if (BurnManager.ImageMissing == uiResult)
                        {
                            DispatcherHelper.CheckInvokeOnUI(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_decryted_file_not_exist"), "",
                                                              "Ok", MessageBoxImage.Warning, Application.Current.MainWindow);
                            });
                        }
                        else if (BurnManager.ImageUnreadable == uiResult)
                        {
                            _gAManager.AsynSendGAReport("BurningProcess", "BurnSituation", "UnknownISO");
                            DispatcherHelper.CheckInvokeOnUI(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_failed_not_full"), "",
                                                              "Ok", MessageBoxImage.Warning, Application.Current.MainWindow);
                            });
                        }
                        else if (BurnManager.DiscTooSmall == uiResult)
                        {
                            _gAManager.AsynSendGAReport("BurningProcess", "BurnFailed", "NoEnoughCD");
                            string langTips = string.Format(GetLanguageString("burn_iso_view_failed_no_enough_storage_space"), Directory.GetDirectoryRoot(configItemInfoObj.SelectedPath));
                            DispatcherHelper.CheckInvokeOnUI(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(langTips, "",
                                                              GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                            });
                        }
                        else if (BurnManager.BurnSucceeded != uiResult)
                        {
                            _gAManager.AsynSendGAReport("BurningProcess", "BurnFailed", "OtherFaile");
                            string langTips = GetLanguageString("burn_iso_view_change_cd_or_use_usb");
                            DispatcherHelper.CheckInvokeOnUI(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(langTips, "",
                                                              GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                            });
                        }
                    }
                    catch (ThreadAbortException ex)
                    {
                        // Reached when OnClosing or OnDriveRemoved aborts this thread inside the
                        // try block. The runtime raises ThreadAbortException again at the end of
                        // this catch, so after finally the thread ends without reaching
                        // ISO_BURN_RETURN; that is why the message and navigation happen here. The
                        // message depends on which path vanished: the SelectedPath root first,
                        // then the target disc root.
                        KillTimer();
                        string message = string.Format("BurnIsoTask rootDir {0}, {1}, received a ThreadAbortException", rootDir, ex.Message);
                        LogHelper.WriteLog("", message);

                        uiResult = 0;
                        if (!Directory.Exists(Path.GetPathRoot(configItemInfoObj.SelectedPath)))
                        {
                            DispatcherHelper.CheckInvokeOnUI(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_failed_not_full"), "",
                                                                      GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                            });
                        }
                        else if (!Directory.Exists(BurnISOModel.Instance().CurSelectedTargetDev.rootDirectory))
                        {
                            DispatcherHelper.CheckInvokeOnUI(() =>
                                {
                                    OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_failed_cd_exception"), "", GetLanguageString("btn_ok"), 
                                                                      MessageBoxImage.Warning, Application.Current.MainWindow);
                                });
                        }
                        NavigationHelper.BrowseBack("/GarlaRel;component/Views/DeviceMediumView.xaml", _view.NavigationFrame);
                    }
                    catch (Exception exp)
                    {
                        // Any other disc exception stops the timer, logs, shows the try-again
                        // message and leaves uiResult at 0 for ISO_BURN_RETURN.
                        KillTimer();
                        string message = string.Format("BurnIsoTask rootDir {0}, {1}", rootDir, exp.Message);
                        LogHelper.WriteLog("", message);

                        uiResult = 0;
                        DispatcherHelper.CheckInvokeOnUI(() =>
                        {
                            OkMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_failed_try_again"), "",
                                                              GetLanguageString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
                        });
                    }
                    finally
                    {
                        BurnManager.GetInstance().BurnProgressEvent -= BurnProgressCDFlagEventHandler;
                        //3. delete cache folder
                        try
                        {
                            // The cache is removed on every exit from the disc burn, including an
                            // abort; a delete error is only logged.
                            if (Directory.Exists(unZipISOCacheDirPath))
                            {
                                DeleteFileHelper.DeleteFolder(unZipISOCacheDirPath);
                            }
                        }
                        catch (Exception exp)
                        {
                            string message = string.Format("BurnIsoTask deleteZipFolder, failed to deleted {0}， {1}.", unZipISOCacheDirPath, exp.Message);
                            LogHelper.WriteLog("", message);
                        }
                    }
                }

            // The decrypt folder is removed on success and on failure alike; after a successful
            // decryption its file has already been moved over the source.
            ISO_BURN_RETURN:
                try
                {
                    //delete decrypted directory.
                    if (!string.IsNullOrEmpty(decryptDirPath) && Directory.Exists(decryptDirPath))
                    {
                        DeleteFileHelper.DeleteFolder(decryptDirPath);
                    }
                }
                catch (Exception exp)
                {
                    string message = string.Format("BurnIsoTask deleteDecryDir, failed to deleted {0}, {1}.", decryptDirPath, exp.Message);
                    LogHelper.WriteLog("", message);
                }

                // On failure the view goes back to the device page if one is attached, and none of
                // the success steps below run.
                if (1 != uiResult)
                {
                    if (this._view != null)
                        NavigationHelper.BrowseBack("/GarlaRel;component/Views/DeviceMediumView.xaml", _view.NavigationFrame);
                    return;
                }

                try
                {
                    // Records the burned file name with the value "burnSuccessed" in the app
                    // config; a failure here is only logged and does not stop the success path.
                    FileInfo isoFile = new FileInfo(targetFilePath);
                    AppConfigObj.WriteConfig(new KeyValuePair<string, string>(isoFile.Name, "burnSuccessed"));

                    string message = string.Format("BurnIsoTask GA {0}:{1}", isoFile.Name, "burnSuccessed");
                    LogHelper.WriteLog("", message);
                }
                catch (Exception exp)
                {
                    string message = string.Format("BurnIsoTask GA {0}", exp.Message);
                    LogHelper.WriteLog("", message);
                }

                try
                {
                    _gAManager.AsynSendGAReport("BurningProcess", "BurnSuccess", isoName);
                }
                catch (Exception ex)
                {
                    string message = string.Format("BurningProcess:BurnSuccess {0}", ex.Message);
                    LogHelper.WriteLog("", message);
                }

                // The back button is enabled again and the bar is forced to 100 before the boot
                // guide page opens.
                BackBtnEnable = true;

                ProgressValue = 100f;

                if(this._view != null)
                NavigationHelper.GoToPage("/GarlaRel;component/Views/BootGuideView.xaml", _view.NavigationFrame);
                
            });
            // A new Thread is a foreground thread unless IsBackground is set, so the burn keeps
            // the process alive until it finishes.
            burnISOThread.Start();
        }

        /// <summary>
        /// Detaches every handler OnActivate attached and stops the timer; the burn thread is not
        /// stopped here.
        /// </summary>
        public override void OnDeactivate()
        {
            if (this.fileConverter != null)
            {
                this.fileConverter.ConverterProgressEvent -= ConverterFileProgressEventHandler;
            }

            if (driveDetector != null)
            {
                driveDetector.DeviceRemoved -= OnDriveRemoved;
            }
            languageSer.LanguageChangedEvent -= LanguageSer_LanguageChangedEvent;
            UDiskBootable.Instance().BurnIsoProgressEvent -= BurnIsoProgressEventHandler;
            UDiskBootable.Instance().BurnIsoFailedEvent -= BurnIsoFailedEventHandler;

            if (progressTimer != null)
            {
                KillTimer();
            }

            base.OnDeactivate();
        }

        /// <summary>
        /// While burning, closing needs a Yes, and any other answer cancels the close. On Yes it
        /// flags the thread and stops decryption, then stops the USB format or, for discs, stops
        /// the timer and pauses 100 ms. Exceptions in these steps are ignored and isCancel is set
        /// to false.
        /// </summary>
        public override void OnClosing(ref bool isCancel)
        {
            if(this.burnISOStatus == BURN_ISO_STATUS.BIS_BURNNING)
            {
                TS.UI.Controls.MessageBoxResult button = YesNoMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_question_close"), "",
                    GetLanguageString("btn_ok"), GetLanguageString("btn_cancel"), MessageBoxImage.Question, Application.Current.MainWindow);
                if(button != TS.UI.Controls.MessageBoxResult.Yes)
                {
                    isCancel = true;
                }
                else
                {
                    _gAManager.AsynSendGAReport("BurningProcess", "BeginBurn", "ShutDown");

                    try
                    {
                        this.stopBurnISOTask = true;
                        if(this.fileConverter != null)
                        {
                            this.fileConverter.StopConvert();
                        }

                        if(this.CurDevMType == DeviceMediumType.DM_DISK)
                        {
                            UDiskBootable.Instance().FormatStop();
                        }
                        else
                        {
                            if (progressTimer != null)
                            {
                                KillTimer();
                            }
                            // With BPF_UNKNOWN, BurnDVD has not reported any stage, so no disc
                            // cancel is started; the stop flag and StopConvert above are then the
                            // only signals to the burn thread.
                            if (burnCDProgressFlag != BURN_PROGRESS_FLAG.BPF_UNKNOWN)
                            {
                                // The cancel sequence runs on its own thread, so OnClosing does
                                // not wait for it. CancelBurnDVD comes first, then the abort, then
                                // folder cleanup; the Exists checks skip folders the burn thread's
                                // finally already deleted.
                                Thread cancelBurnThread = new Thread(() =>
                                {
                                    BurnManager.GetInstance().CancelBurnDVD();

                                    if(burnISOThread != null)
                                    {
                                        burnISOThread.Abort();
                                    }
                                    try
                                    {
                                        //delete decrypted directory.
                                        if (!string.IsNullOrEmpty(decryptDirPath) && Directory.Exists(decryptDirPath))
                                        {
                                            DeleteFileHelper.DeleteFolder(decryptDirPath);
                                        }
                                    }
                                    catch (Exception exp)
                                    {
                                        string message = string.Format("OnClosing deleteDecryDir, failed to deleted {0}, {1}.", decryptDirPath, exp.Message);
                                        LogHelper.WriteLog("", message);
                                    }

                                    try
                                    {
                                        //3. delete cache folder
                                        if (!string.IsNullOrEmpty(unZipISOCacheDirPath) && Directory.Exists(unZipISOCacheDirPath))
                                        {
                                            DeleteFileHelper.DeleteFolder(unZipISOCacheDirPath);
                                        }
                                    }
                                    catch (Exception exp)
                                    {
                                        string message = string.Format("OnClosing deleteZipFolder, failed to deleted {0}, {1}.", unZipISOCacheDirPath, exp.Message);
                                        LogHelper.WriteLog("", message);
                                    }
                                });
                                cancelBurnThread.Start();
                            }
                        System.Threading.Thread.Sleep(100);
                        }
                    }
                    catch (Exception)
                    {

                    }
                    isCancel = false;
                }
            }                 
            
            base.OnClosing(ref isCancel);
        }

        /// <summary>
        /// A new command is built on each get. Outside BIS_BURNNING, backMsgResult stays None and
        /// the command returns without doing anything. On Yes it shows the cancelling tip, disables
        /// the button and sends the same stop signals as OnClosing, but never calls CancelBurnDVD;
        /// it does not navigate itself.
        /// </summary>
        public RelayCommand BackCommand
        {
            get
            {
                RelayCommand cmd = new RelayCommand(new Action<object>(p =>
                {
                    TS.UI.Controls.MessageBoxResult backMsgResult = TS.UI.Controls.MessageBoxResult.None;
                    if (burnISOStatus == BURN_ISO_STATUS.BIS_BURNNING)
                    {
                        backMsgResult = YesNoMessageDialogCustom.ShowMessage(GetLanguageString("burn_iso_view_question_back"), "", GetLanguageString("btn_ok"),
                            GetLanguageString("btn_cancel"), MessageBoxImage.Question, Application.Current.MainWindow);
                    }

                    if(backMsgResult != TS.UI.Controls.MessageBoxResult.Yes)
                    {
                        return;
                    }

                    try
                    {
                        this.BurnProgressTips = GetLanguageString("burn_iso_view_cancel_operator_ing");
                        this.BackBtnEnable = false;

                        this.StopBurnISOTask = true;
                        if(this.fileConverter != null)
                        {
                            this.fileConverter.StopConvert();
                        }

                        if (this.CurDevMType == DeviceMediumType.DM_DISK)
                        {
                            UDiskBootable.Instance().FormatStop();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }));
                return cmd;
            }
        }

        /// <summary>
        /// Property form of stopBurnISOTask that raises change notification; handlers that write
        /// the field directly skip the notification.
        /// </summary>
        public bool StopBurnISOTask
        {
            get
            {
                return stopBurnISOTask;
            }
            set
            {
                this.stopBurnISOTask = value;
                NotifyOfPropertyChange("StopBurnISOTask");
            }
        }
        public DeviceMediumType CurDevMType
        {
            get { return curDevMType; }
            set
            {
                curDevMType = value;
                NotifyOfPropertyChange("CurDevMType");
            }
        }

        /// <summary>
        /// Only an increase is applied, so repeated or out-of-order reports cannot move the bar
        /// back; the bar shows decryptProgress scaled by decryptProgressRate. Example with 0.1: 30%
        /// decrypted shows as 3. On each increase the remaining space need is checked again, and
        /// conversion is stopped and cancel is flagged when it exceeds free space minus 50 MiB.
        /// </summary>
        private void ConverterFileProgressEventHandler(object obj, ConverterProgressEventArgs args)
        {
            if (this.decryptProgress < args.Progress)
            {
                this.decryptProgress = args.Progress;

                this.ProgressValue = this.decryptProgress * this.decryptProgressRate;

                if (!string.IsNullOrEmpty(decryptDirPath))
                {
                    long freeSpace = DiskHelper.GetHardDiskFreeSpace(Path.GetPathRoot(decryptDirPath));
                    string rootPath = Path.GetPathRoot(decryptDirPath);
                    if (this.encryptionISOLength * (100.0f - this.decryptProgress) / 100 > (freeSpace - 50L * 1048576))
                    {
                        this.stopBurnISOTask = true;
                        this.fileConverter.StopConvert();
                    }
                }
            }

            // A progress of -1 clears the encrypted flag, flags cancel and stops the converter, so
            // the burn thread stops at its next cancel check after Convert.
            if (-1 == args.Progress)
            {
                this.flagExistEncryptedIsoFile = false;
                this.stopBurnISOTask = true;
                this.fileConverter.StopConvert();
                LogHelper.WriteLog("", "ConverterFileProgressEventHandler End!");
            }
        }

        /// <summary>
        /// Format-stage events, from FORMAT_START up to but not including COPY, nudge the bar by
        /// 0.01 each until it reaches 15. Copy events blend decryption and copy progress and never
        /// lower the bar. Example with rate 0.1: after 100% decrypted, a copy value of 50 gives 10
        /// + 45 = 55; with no decryption (decryptProgress not above 0.001) the copy value is used
        /// directly.
        /// </summary>
        public void BurnIsoProgressEventHandler(object obj, BurnIsoProgressEventArgs args)
        {
            ACTION_TYPE eActionType = args.ActionType;
            this.burnProgress = args.ProgressValue;
            if (eActionType >= ACTION_TYPE.AT_ACTION_FORMAT_START && eActionType < ACTION_TYPE.AT_ACTION_COPY)
            {
                if (this.progressValue < 15)
                {
                    this.ProgressValue = this.ProgressValue + 1.0f / 100;
                }
            }
            else if (ACTION_TYPE.AT_ACTION_COPY == eActionType)
            {
                if (args.ProgressValue == -1)
                {
                    this.flagExistBurningIsoFile = false;
                }
                float progress = this.decryptProgress > 1.0f / 1000 ? this.decryptProgress * this.decryptProgressRate + this.burnProgress * (1 - this.decryptProgressRate) : this.burnProgress;
                ProgressValue = (progress <= ProgressValue) ? ProgressValue : progress;
            }
        }

        public void BurnIsoSuccessedEventHandler(object obj)
        {
            BackBtnShow = Visibility.Visible;
        }

        /// <summary>
        /// Stores the failure code and shows the back button once UDiskBootable reports a failure.
        /// </summary>
        public void BurnIsoFailedEventHandler(object obj, ERROR_CODE iErrorCode)
        {
            formatErrorCode = iErrorCode;
            BackBtnShow = Visibility.Visible;        
        }    

        /// <summary>
        /// Closes any running timer first so only one ticks. Each tick, while the bar is under
        /// dMaxProgressValue, adds the current progressStep field, so a step recomputed on BURNNING
        /// takes effect on the next tick. The bar rises only up to a cap per stage: 20 unzip, 25
        /// read info, 30 format, 98 burning, 99 end. burnProgress keeps growing while a cap holds
        /// the bar, so the bar can jump when a later stage raises the cap. Once the bar reaches the
        /// maximum, the timer stops itself.
        /// </summary>
        private void InitTimer(int iInterval, double dMaxProgressValue, float dProgressStep)
        {
            KillTimer();

            progressTimer = new System.Timers.Timer(iInterval);
            progressTimer.Elapsed += new System.Timers.ElapsedEventHandler(
                (x, y) =>
                {
                    if (this.ProgressValue < dMaxProgressValue)
                    {
                        burnProgress = burnProgress + progressStep;

                        // Same blend as the copy handler: after a full decryption with rate 0.1
                        // and burnProgress 20, progress is 10 + 18 = 28; without decryption it is
                        // burnProgress itself.
                        float progress = this.decryptProgress > 1.0f / 1000 ? this.decryptProgress * this.decryptProgressRate + this.burnProgress * (1 - this.decryptProgressRate) : this.burnProgress;

                        switch (burnCDProgressFlag)
                        {
                            case BURN_PROGRESS_FLAG.BPF_UNZIP:
                                {
                                    if (ProgressValue < 20)
                                    {
                                        ProgressValue = (progress <= ProgressValue) ? ProgressValue : progress;
                                    }
                                    break;
                                }
                            case BURN_PROGRESS_FLAG.BPF_READ_INFO:
                                {
                                    //Burn CD
                                    if (ProgressValue < 25)
                                    {
                                        ProgressValue = (progress <= ProgressValue) ? ProgressValue : progress;
                                    }
                                    break;
                                }
                            case BURN_PROGRESS_FLAG.BPF_FORMAT:
                                {
                                    //Burn CD
                                    if (ProgressValue < 30)
                                    {
                                        ProgressValue = (progress <= ProgressValue) ? ProgressValue : progress;
                                    }
                                    break;
                                }
                            case BURN_PROGRESS_FLAG.BPF_BURNNING:
                                {
                                    //Burn CD
                                    if (ProgressValue < 98)
                                    {
                                        ProgressValue = (progress <= ProgressValue) ? ProgressValue : progress;
                                    }
                                    break;
                                }
                            case BURN_PROGRESS_FLAG.BPF_BURN_END:
                                {
                                    //Burn CD
                                    if (ProgressValue < 99)
                                    {
                                        ProgressValue = (progress <= ProgressValue) ? ProgressValue : progress;
                                    }
                                    break;
                                }
                            default:
                                {
                                    if (ProgressValue >= 100)
                                    {
                                        ProgressValue = 100;
                                    }
                                    break;
                                }

                        }


                    }
                    else
                    {
                        if (ProgressValue >= 100)
                        {
                            ProgressValue = 100;
                        }
                        KillTimer();
                    }
                }
                );
            // With AutoReset, Elapsed fires every interval on a thread-pool thread until KillTimer
            // stops and closes the timer.
            progressTimer.AutoReset = true;
            progressTimer.Enabled = true;
            progressTimer.Start();
        }

        private void KillTimer()
        {
            // The field is taken and nulled in one step, so the timer's own tick and the burn
            // thread can both call this at once. Later null checks rely on the field being null.
            System.Timers.Timer timer = Interlocked.Exchange(ref progressTimer, null);
            if (timer != null)
            {
                timer.Stop();
                timer.Close();
            }
        }

        /// <summary>
        /// The tip is chosen from the stop flag, so after back, close or a cancel the cancelling
        /// text stays shown in the new language.
        /// </summary>
        private void LanguageSer_LanguageChangedEvent(object sender, AppService.Component.LanguageChangedEventArgs e)
        {
            if (this.StopBurnISOTask)
            {
                BurnProgressTips = GetLanguageString("burn_iso_view_cancel_operator_ing");
                
            }
            else
            {
                BurnProgressTips = GetLanguageString("burn_iso_view_wait");
            }
        }

        /// <summary>
        /// Records each stage BurnManager reports. On BURNNING it sizes the timer step so
        /// burnProgress reaches about 98 as writing ends: time is the cache size divided by
        /// writeSpeed × SectorSize and is used as a tick count, and step = (98 − bar) / time.
        /// Example: with time 1,000 and the bar at 30, the step is 68 / 1,000 = 0.068 per tick.
        /// </summary>
        private void BurnProgressCDFlagEventHandler(object sender, BurnProgressEventArgs e)
        {
            this.burnCDProgressFlag = e.BurnProgressFlag;

            if (this.burnCDProgressFlag == BURN_PROGRESS_FLAG.BPF_BURNNING)
            {
                string cacheDir = e.CacheDirPath;
                // Without the cache folder the size cannot be measured, so the previous step is
                // kept.
                if (!Directory.Exists(cacheDir))
                {
                    return;
                }

                int writeSpeed = e.WriteSpeed;
                long time = DiskHelper.GetFolderSize(cacheDir) / (writeSpeed * CdDvdDriver.SectorSize);
                // A cache smaller than one tick's write gives time 0 through integer division,
                // which falls back to the default step of 0.1.
                if (time <= 0)
                {
                    this.progressStep = 0.1f;
                    return;
                }

                this.progressStep = (98 - this.progressValue) / time;
            }
        }

        private float progressValue;
        /// <summary>
        /// Percentage from 0 to 100 bound to the bar; it is written from the burn thread, the timer
        /// and event handlers.
        /// </summary>
        public float ProgressValue
        {
            get { return progressValue; }
            set
            {
                progressValue = value;
                NotifyOfPropertyChange("ProgressValue");
            }
        }

        private Visibility backBtnShow = Visibility.Visible;
        public Visibility BackBtnShow
        {
            get { return backBtnShow; }
            set
            {
                backBtnShow = value;
                NotifyOfPropertyChange("BackBtnShow");
            }
        }

        private bool backBtnEnable = true;
        public bool BackBtnEnable
        {
            get { return backBtnEnable; }
            set
            {
                backBtnEnable = value;
                NotifyOfPropertyChange("BackBtnEnable");
            }
        }

        private string burnProgressTips = string.Empty;
        public string BurnProgressTips
        {
            get { return burnProgressTips; }
            set
            {
                burnProgressTips = value;
                NotifyOfPropertyChange("BurnProgressTips");
            }
        }

        /// <summary>
        /// Each removal starts a thread that takes cancelBurnDvdThreadLock, so removals are handled
        /// one after another, and only CD/DVD burns react. If the target drive went away before
        /// BurnDVD reported a stage, it stops the timer and decryption; during BURNNING below 97%
        /// it cancels and aborts only when the drive now reports no media. If the root of
        /// SelectedPath went away, it stops everything, cancels the disc burn and aborts during
        /// read-info, format or burning.
        /// </summary>
        private void OnDriveRemoved(object sender, DriveDetectorEventArgs e)
        {
            cancelBurnDvdThread = new Thread(() =>
            {
                lock (cancelBurnDvdThreadLock)
                {
                    try
                    {
                        if ((CurDevMType == DeviceMediumType.DM_CD_AND_DVD) && (e.Drive == BurnISOModel.Instance().CurSelectedTargetDev.rootDirectory))
                        {
                            if (burnCDProgressFlag == BURN_PROGRESS_FLAG.BPF_UNKNOWN)
                            {
                                KillTimer();
                                stopBurnISOTask = true;
                                if (fileConverter != null)
                                {
                                    fileConverter.StopConvert();
                                }

                                string message = string.Format("OnDriveRemoved, {0}", e.Drive);
                                LogHelper.WriteLog("", message);
                            }
                            else if (ProgressValue < 97 && burnCDProgressFlag == BURN_PROGRESS_FLAG.BPF_BURNNING)
                            {
                                CdDvdDriver cdDvdDriver = CdDvdDriver.Instance();
                                CDDVDAttributes attribute = cdDvdDriver.AnalysisCdDvdAttributes(BurnISOModel.Instance().CurSelectedTargetDev.rootDirectory);
                                if(!attribute.HasMedia)
                                {
                                    BurnManager.GetInstance().CancelBurnDVD();
                                    // The abort comes a second after CancelBurnDVD; inside
                                    // BurnDVD's try it lands in the burn thread's
                                    // ThreadAbortException handler, which shows the message and
                                    // navigates back.
                                    Thread.Sleep(1000);
                                    if (burnISOThread != null)
                                    {
                                        burnISOThread.Abort();
                                    }
                                }
                                string message = string.Format("OnDriveRemoved, {0}", e.Drive);
                                LogHelper.WriteLog("", message);
                            }
                        }
                        else if ((CurDevMType == DeviceMediumType.DM_CD_AND_DVD) && (e.Drive == Path.GetPathRoot(configItemInfoObj.SelectedPath)))
                        {
                            KillTimer();
                            stopBurnISOTask = true;
                            if (fileConverter != null)
                            {
                                fileConverter.StopConvert();
                            }
                            BurnManager.GetInstance().CancelBurnDVD();
                            if (burnCDProgressFlag == BURN_PROGRESS_FLAG.BPF_BURNNING || burnCDProgressFlag == BURN_PROGRESS_FLAG.BPF_READ_INFO || burnCDProgressFlag == BURN_PROGRESS_FLAG.BPF_FORMAT)
                            {
                                if (burnISOThread != null)
                                {
                                    burnISOThread.Abort();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // On any error in this logic it still stops the timer and cancels the disc
                        // burn, and aborts the burn thread only while burning below 97%.
                        string message = string.Format("cancelBurnDvdThread, {0}", ex.Message);
                        LogHelper.WriteLog("", message);

                        KillTimer();
                        BurnManager.GetInstance().CancelBurnDVD();
                        if (ProgressValue < 97 && burnCDProgressFlag == BURN_PROGRESS_FLAG.BPF_BURNNING)
                        {
                            Thread.Sleep(1000);
                            if (burnISOThread != null)
                            {
                                burnISOThread.Abort();
                            }
                        }
                    }
                    finally
                    {
                        cancelBurnDvdThread = null;
                    }
                }//lock
            });
            cancelBurnDvdThread.Start();
        }

        /// <summary>
        /// Copies scan results onto the shared DeviceMediumModel; the burn thread subscribes it
        /// only around the first scan. A null args is only logged and leaves the model unchanged.
        /// </summary>
        public void ScanIsoEventHandler(object sender, BurnIsoManager.ScanIsoEventArgs args)
        {
            if (args != null)
            {
                DeviceMediumModel.Instance().IsMismatchSize = args.IsMismatchSize;
                DeviceMediumModel.Instance().HasWinInst = args.HasWinInst;
            }
            else
            {
                LogHelper.WriteLog("", "ScanIsoEventHandler, args is null.");
            }
        }
    }
}
