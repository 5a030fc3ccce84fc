using AppService.VVM;
using BurnIsoManager;
using GarlaRel.Controls;
using GarlaRel.Helper;
using GarlaRel.Manager;
using GarlaRel.Models;
using GarlaRel.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using TS.UI.Presentations;

namespace GarlaRel.ViewModel
{
    /// <summary>
    /// View model of the first page. The download tab lists the images of config\ISOList.csv,
    /// filtered by language; the import tab takes a local .iso file, dropped or picked.
    /// </summary>
    public class ImportISOViewModel : BaseViewModel
    {
        private const string ISOListFileName = "ISOList.csv";
        /// <summary>
        /// Used when the config has no downloadHost or cannot be read.
        /// </summary>
        private const string DefaultDownloadHost = "http://localhost";
        private const string DeviceMediumViewUri = "/GarlaRel;component/Views/DeviceMediumView.xaml";
        private const string DownloadISOViewUri = "/GarlaRel;component/Views/DownloadISOView.xaml";

        private List<ISOListItem> allISOItems = new List<ISOListItem>();
        private string downloadHost = string.Empty;

        private ObservableCollection<string> isoLanguages = new ObservableCollection<string>();
        public ObservableCollection<string> ISOLanguages
        {
            get
            {
                return isoLanguages;
            }
        }

        private string selectedISOLanguage = string.Empty;
        public string SelectedISOLanguage
        {
            get
            {
                return selectedISOLanguage;
            }
            set
            {
                selectedISOLanguage = value;
                NotifyOfPropertyChange("SelectedISOLanguage");
            }
        }

        private ObservableCollection<ISOListItem> isoItems = new ObservableCollection<ISOListItem>();
        public ObservableCollection<ISOListItem> ISOItems
        {
            get
            {
                return isoItems;
            }
        }

        private ISOListItem selectedISOItem;
        public ISOListItem SelectedISOItem
        {
            get
            {
                return selectedISOItem;
            }
            set
            {
                selectedISOItem = value;
                NotifyOfPropertyChange("SelectedISOItem");
            }
        }

        /// <summary>
        /// Path of the imported image; empty until one is imported, which selects the import tab's
        /// template.
        /// </summary>
        private string importedISOPath = string.Empty;
        public string ImportedISOPath
        {
            get
            {
                return importedISOPath;
            }
            set
            {
                importedISOPath = value ?? string.Empty;
                NotifyOfPropertyChange("ImportedISOPath");
            }
        }

        public ImportISOViewModel() : base()
        {
            try
            {
                downloadHost = new AppConfigHelper("GarlaRel.exe.config").ReadConfig("downloadHost");
            }
            catch (Exception ex)
            {
                // A config failure is only logged; the default host is then used.
                LogHelper.WriteLog(string.Empty, string.Format("ImportISOViewModel, read downloadHost: {0}", ex.Message));
            }
            if (string.IsNullOrWhiteSpace(downloadHost))
            {
                downloadHost = DefaultDownloadHost;
            }

            // Found next to the executable, not in the working directory.
            LoadISOList(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", ISOListFileName));
            // Languages keep the order in which they first appear in the file. The comparison is
            // ordinal, so "en" and "EN" count as two.
            foreach (string language in allISOItems.Select(p => p.Language).Distinct())
            {
                isoLanguages.Add(language);
            }
            // An empty list gives "", which FilterISOList treats as no filter.
            selectedISOLanguage = isoLanguages.FirstOrDefault() ?? string.Empty;
            FilterISOList();
        }

        #region Commands

        /// <summary>
        /// Shows only the images of the selected language and selects the first of them.
        /// </summary>
        public RelayCommand OSLanguageFilterCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    FilterISOList();
                });
            }
        }

        /// <summary>
        /// An image already complete in the download folder goes straight to the device page;
        /// otherwise the download page fetches it (and resumes a partial file).
        /// </summary>
        public RelayCommand DownloadISOCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    if (selectedISOItem == null)
                    {
                        ShowMessage(GetLanguageString("import_iso_page_select_iso_tip"));
                        return;
                    }
                    // Copies the selection into the shared download model, where DownloadService
                    // gets the file name.
                    DG_SelectionChanged(null, null);

                    ConfigItemInfo configItemInfoObj = null;
                    FilePathHelper.GetInstance().LoadConfigItemInfo(ref configItemInfoObj);
                    string localIsoFilePath = Path.Combine(configItemInfoObj.DownloadPath, selectedISOItem.FileName);
                    // Only an exact length match counts as complete. A shorter or longer file goes
                    // to the download page.
                    if (File.Exists(localIsoFilePath) && (ulong)new FileInfo(localIsoFilePath).Length == selectedISOItem.FileSize)
                    {
                        // The result is not checked: a downloaded image may be encrypted and is
                        // then decrypted and scanned again when it is burnt.
                        ScanISOFile(localIsoFilePath);
                        DeviceMediumModel.Instance().CurSelectedIsoPath = localIsoFilePath;
                        GoToPage(DeviceMediumViewUri);
                    }
                    else
                    {
                        GoToPage(DownloadISOViewUri);
                    }
                });
            }
        }

        /// <summary>
        /// Takes the path of a dropped file.
        /// </summary>
        public RelayCommand DropISOCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // A parameter that is not a string becomes null, which ImportISOFile refuses
                    // as a missing file.
                    ImportISOFile(p as string);
                });
            }
        }

        public RelayCommand BrowseISOCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                    openFileDialog.Filter = "ISO (*.iso)|*.iso";
                    openFileDialog.CheckFileExists = true;
                    openFileDialog.Multiselect = false;
                    if (openFileDialog.ShowDialog(Application.Current.MainWindow) == true)
                    {
                        // The filter only narrows the list; ImportISOFile checks the extension
                        // again, as it does for dropped files.
                        ImportISOFile(openFileDialog.FileName);
                    }
                });
            }
        }

        /// <summary>
        /// Imports the shown image again (the download tab may have changed the shared model in
        /// the meantime) and goes to the device page.
        /// </summary>
        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // With nothing imported, the path is empty and the "file not exist" message is
                    // shown.
                    if (ImportISOFile(importedISOPath))
                    {
                        GoToPage(DeviceMediumViewUri);
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// Puts the selected image into the download model. Called with null arguments.
        /// </summary>
        public void DG_SelectionChanged(object sender, EventArgs e)
        {
            // Reads the field, not the arguments, so null sender and args are fine.
            ISOListItem item = selectedISOItem;
            if (item == null)
            {
                return;
            }

            DlISOFileBaseInfo info = DownloadFileModel.Instance().DlISOFileBaseInfo;
            if (info == null)
            {
                // Recreated when something has set the shared info to null.
                info = new DlISOFileBaseInfo();
                DownloadFileModel.Instance().DlISOFileBaseInfo = info;
            }
            info.fileName = item.ShowName;
            info.SourceFileName = item.FileName;
            info.fileSize = item.FileSize;
            info.UrlAddr = downloadHost.TrimEnd('/') + "/" + item.UrlPath.TrimStart('/');
            DeviceMediumModel.Instance().DownloadIsoShowName = item.ShowName;
        }

        public void ScanIsoEventHandler(object sender, ScanIsoEventArgs args)
        {
            if (args != null)
            {
                DeviceMediumModel.Instance().IsMismatchSize = args.IsMismatchSize;
                DeviceMediumModel.Instance().HasWinInst = args.HasWinInst;
            }
            else
            {
                // The flags keep the false values that ScanISOFile set before scanning.
                LogHelper.WriteLog(string.Empty, "ImportISOViewModel ScanIsoEventHandler, args is null.");
            }
        }

        #region private method

        /// <summary>
        /// Reads "shown name,OS,language,file name,size,URL path" lines; empty lines, lines
        /// starting with '#' and malformed lines are skipped. A missing file gives an empty list.
        /// </summary>
        private void LoadISOList(string listFilePath)
        {
            if (!File.Exists(listFilePath))
            {
                LogHelper.WriteLog(string.Empty, string.Format("LoadISOList, {0} not found", listFilePath));
                return;
            }

            try
            {
                // There is no quoting, so a field that contains a comma makes the line malformed.
                foreach (string line in File.ReadAllLines(listFilePath, Encoding.UTF8))
                {
                    string text = line.Trim();
                    if (text.Length == 0 || text.StartsWith("#"))
                    {
                        continue;
                    }

                    string[] fields = text.Split(',').Select(p => p.Trim()).ToArray();
                    ulong fileSize;
                    // Example line: "Name,OS,en,a.iso,4700000000,/iso/a.iso". The size is compared
                    // with the file length in bytes.
                    if (fields.Length != 6 || !ulong.TryParse(fields[4], out fileSize))
                    {
                        LogHelper.WriteLog(string.Empty, string.Format("LoadISOList, bad line: {0}", text));
                        continue;
                    }

                    allISOItems.Add(new ISOListItem()
                    {
                        ShowName = fields[0],
                        OS = fields[1],
                        Language = fields[2],
                        FileName = fields[3],
                        FileSize = fileSize,
                        UrlPath = fields[5]
                    });
                }
            }
            catch (Exception ex)
            {
                // Items read before the error stay in the list.
                LogHelper.WriteLog(string.Empty, string.Format("LoadISOList, {0}", ex.Message));
            }
        }

        private void FilterISOList()
        {
            // The bound collection is refilled in place rather than replaced.
            isoItems.Clear();
            foreach (ISOListItem item in allISOItems)
            {
                if (string.IsNullOrEmpty(selectedISOLanguage) || item.Language == selectedISOLanguage)
                {
                    isoItems.Add(item);
                }
            }
            // An empty result selects null, and DG_SelectionChanged then leaves the shared model
            // as it was.
            SelectedISOItem = isoItems.FirstOrDefault();
            DG_SelectionChanged(null, null);
        }

        /// <summary>
        /// Checks and scans a local image, then makes it the image to burn. A missing file, a
        /// file that is not .iso or an unreadable image is refused with a message.
        /// </summary>
        private bool ImportISOFile(string isoPath)
        {
            if (string.IsNullOrEmpty(isoPath) || !File.Exists(isoPath))
            {
                ShowMessage(GetLanguageString("import_iso_page_file_not_exist"));
                return false;
            }
            if (!string.Equals(Path.GetExtension(isoPath), ".iso", StringComparison.OrdinalIgnoreCase))
            {
                ShowMessage(GetLanguageString("import_iso_page_not_iso_file"));
                return false;
            }
            if (ScanISOFile(isoPath) != 0)
            {
                ShowMessage(GetLanguageString("import_iso_page_iso_file_uncomplete"));
                return false;
            }

            // An imported file has no list name, so the name left by a list selection is cleared.
            DeviceMediumModel.Instance().CurSelectedIsoPath = isoPath;
            DeviceMediumModel.Instance().DownloadIsoShowName = string.Empty;
            ImportedISOPath = isoPath;
            return true;
        }

        /// <summary>
        /// Scans the image; the handler stores HasWinInst and IsMismatchSize. Returns 0 for a
        /// readable image.
        /// </summary>
        private int ScanISOFile(string isoPath)
        {
            // Reset first so values from an earlier scan do not remain if the handler is not
            // called.
            DeviceMediumModel.Instance().HasWinInst = false;
            DeviceMediumModel.Instance().IsMismatchSize = false;
            // Removing before adding keeps the handler from being subscribed twice.
            UDiskBootable.Instance().ScanIsoEvent -= ScanIsoEventHandler;
            UDiskBootable.Instance().ScanIsoEvent += ScanIsoEventHandler;
            try
            {
                return UDiskBootable.Instance().UpdateParamOptionsByScan(isoPath);
            }
            finally
            {
                // Unsubscribes even when the scan throws.
                UDiskBootable.Instance().ScanIsoEvent -= ScanIsoEventHandler;
            }
        }

        private void ShowMessage(string message)
        {
            OkMessageDialogCustom.ShowMessage(message, "", GetLanguageString("btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
        }

        private void GoToPage(string uri)
        {
            // Without a view, navigation is skipped without a message.
            if (_view != null)
            {
                NavigationHelper.GoToPage(uri, _view.NavigationFrame);
            }
        }

        #endregion
    }

    /// <summary>
    /// One image of the download list.
    /// </summary>
    public class ISOListItem
    {
        public string ShowName { get; set; }
        public string OS { get; set; }
        public string Language { get; set; }
        public string FileName { get; set; }
        public ulong FileSize { get; set; }
        public string UrlPath { get; set; }

        public string FileSizeText
        {
            get
            {
                return StorageUnitConversionHelper.HumanizeStorageSize(FileSize);
            }
        }
    }
}
