using AppService.Component;
using AppService.Core;
using Downloader.Business.Contract.Events;
using GarlaRel.Manager;
using GarlaRel.Models;
using GarlaRel.Services;
using GarlaRel.ViewModel;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using TSCommon;
using Xunit;

namespace GarlaRel.Tests
{
    /// <summary>
    /// Tests that register services in the IoC container, which is one static singleton.
    /// </summary>
    [Collection("IoC")]
    public class PageTests
    {
        /// <summary>
        /// Runs before each test, so a language set by one test does not carry into the next. The
        /// "IoC" collection keeps these tests from running in parallel with each other.
        /// </summary>
        public PageTests()
        {
            IoC.Set<ILanguageService>(new FakeLanguageService("en"));
            IoC.Set<IGAManager>(new GAManager());
        }

        [Theory]
        [InlineData("zhtw", LanguageType.ZH_TW)]
        [InlineData("ko", LanguageType.US_English)]
        public void GetCurrentLan_MapsTheCurrentLanguage(string name, LanguageType expected)
        {
            IoC.Set<ILanguageService>(new FakeLanguageService(name));

            Assert.Equal(expected, MenuCommands.GetCurrentLan());
        }

        [Fact]
        public void DownloadProgress_NeverGoesBack()
        {
            DownloadISOViewModel vm = new DownloadISOViewModel();

            vm.DownloadProgressHandler(null, new DownloadSpeedEventArgs() { DownloadSize = 500, TotalSize = 1000, Speed = 10, Progress = 50 });
            // A smaller report after a larger one is ignored: size stays 500 and progress stays
            // 50.
            vm.DownloadProgressHandler(null, new DownloadSpeedEventArgs() { DownloadSize = 300, TotalSize = 1000, Speed = 10, Progress = 30 });
            Assert.Equal(500UL, vm.DownloadSize);
            Assert.Equal(50.0, vm.DownloadProgress);

            // Size and progress are held back separately: the size moves on to 600, but progress
            // 40 is below 50 and is dropped.
            vm.DownloadProgressHandler(null, new DownloadSpeedEventArgs() { DownloadSize = 600, TotalSize = 1000, Speed = 10, Progress = 40 });
            Assert.Equal(600UL, vm.DownloadSize);
            Assert.Equal(50.0, vm.DownloadProgress);
        }

        [Fact]
        public void DownloadCancelled_MarksTheDownloadAbnormal()
        {
            DownloadISOViewModel vm = new DownloadISOViewModel();

            // The fake language service returns keys as they are, so the message comes back as its
            // key.
            vm.DownloadCancelledHandler(new DownloadCancelledEventArgs(new WebException("The operation has timed out")));

            Assert.Equal(DownloadStatus.DOWNLOAD_ABNORMAL, vm.DlStatus);
            Assert.True(vm.DownloadCancelledException);
            Assert.Equal("download_iso_page_timeout", vm.NetWorkExceptionInfo);
        }

        [Fact]
        public void RefreshDevice_SameStickTwice_ListsItOnce()
        {
            DeviceMediumViewModel vm = new DeviceMediumViewModel();

            // The same drive reported twice gives a single entry. Its root comes from the letter
            // in parentheses: "KINGSTON (E:)" gives E:\.
            vm.RefreshDeviceEventHandler(null, "KINGSTON (E:)", 1);
            vm.RefreshDeviceEventHandler(null, "KINGSTON (E:)", 1);

            Assert.Equal(@"E:\", Assert.Single(vm.UDiskDeviceMedium).rootDirectory);
        }

        [Fact]
        public void DeviceRefresh_KeepsTheSelectedStickByDeviceNumber()
        {
            // The real DeviceManager is used, and the test expects it to find no sticks on the
            // machine it runs on.
            IoC.Set<IDeviceManager>(new DeviceManager());
            DeviceMediumViewModel vm = new DeviceMediumViewModel();
            vm.RefreshDeviceEventHandler(null, "A (E:)", 1);
            vm.RefreshDeviceEventHandler(null, "B (F:)", 2);
            vm.RefreshDeviceEventHandler(null, "C (G:)", 3);
            vm.RefreshDeviceEndEventHandler(null);
            // Selects the second entry, stick 2 on F:.
            vm.SwitchDeviceInfo(vm.UDiskDeviceMedium[1]);

            // The refresh worker ends by choosing the CD/DVD drive.
            ManualResetEvent refreshed = new ManualResetEvent(false);
            vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "CurSelectedCdDevMedium")
                {
                    refreshed.Set();
                }
            };
            vm.OnActivate();
            Assert.True(refreshed.WaitOne(20000));
            Assert.Empty(vm.UDiskDeviceMedium);
            // The stick that is gone is no longer selected.
            Assert.Null(vm.CurSelectedUDiskDevMedium);

            // Neither the first entry nor the old position holds stick 2 now.
            vm.RefreshDeviceEventHandler(null, "C (G:)", 3);
            vm.RefreshDeviceEventHandler(null, "A (E:)", 1);
            vm.RefreshDeviceEventHandler(null, "B (F:)", 2);
            vm.RefreshDeviceEndEventHandler(null);
            // Stick 2 comes back at a new position and is selected again by its device number.
            vm.OnDeactivate();

            Assert.Equal(2, vm.CurSelectedUDiskDevMedium.deviceNum);
        }

        [Fact]
        public void DownloadList_ShowsTheChosenLanguage_AndAddressIsDownloadHostPlusPath()
        {
            // The page reads GarlaRel.exe.config from the working folder.
            string dir = TestData.TempDir();
            File.WriteAllText(Path.Combine(dir, "GarlaRel.exe.config"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>"
                + "<add key=\"downloadHost\" value=\"http://127.0.0.1:8080/\" /></appSettings></configuration>");
            // The working folder belongs to the whole process, so it is put back in finally even
            // if the constructor throws.
            string workingDir = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            ImportISOViewModel vm;
            try
            {
                vm = new ImportISOViewModel();
            }
            finally
            {
                Environment.CurrentDirectory = workingDir;
                // The folder is gone before the assertions run, so the view model must read the
                // config in its constructor.
                Directory.Delete(dir, true);
            }

            Assert.Contains("German", vm.ISOLanguages);
            vm.SelectedISOLanguage = "German";
            vm.OSLanguageFilterCommand.Execute(null);
            Assert.NotEmpty(vm.ISOItems);
            Assert.All(vm.ISOItems, p => Assert.Equal("German", p.Language));

            vm.SelectedISOItem = vm.ISOItems.Last();
            vm.DG_SelectionChanged(null, null);
            DlISOFileBaseInfo info = DownloadFileModel.Instance().DlISOFileBaseInfo;
            // The expected address is the host without its trailing slash, followed by the item's
            // UrlPath.
            Assert.Equal("http://127.0.0.1:8080" + vm.SelectedISOItem.UrlPath, info.UrlAddr);
            Assert.Equal(vm.SelectedISOItem.FileName, info.SourceFileName);
        }
    }
}
