/*
 * Starts the WPF application. Before base startup it registers the device manager in the IoC
 * container, then checks whether a buy or register page should open and wires the registration
 * helper's actions to product links. The startup handler builds the main window, loads nine
 * language dictionaries, shows a modal loading dialog, applies the current culture and finally
 * shows the window. It also builds the app configuration from a binary file, stamped with the
 * running version and build date.
 */
using AppService;
using AppService.Component;
using AppService.Core;
using CommonRegister;
using GarlaRel.Dialogs;
using GarlaRel.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace GarlaRel
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : TSApplication, ITSApplication
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // The window is created here but not shown until the end, after the loading dialog
            // closes and the culture is applied.
            MainWindow = new MainWindow();
            ILanguageService langSer = IoC.Get<ILanguageService>();
            // Init receives null and the pack URIs of nine resource dictionaries, one per
            // language; CurrentInfo, read below, comes from this service.
            langSer.Init(null, new List<Uri>()
             {
                 new Uri("/GarlaRel;component/Languages/de.xaml",UriKind.RelativeOrAbsolute),
                    new Uri("/GarlaRel;component/Languages/en.xaml",UriKind.RelativeOrAbsolute),
                    new Uri("/GarlaRel;component/Languages/es.xaml",UriKind.RelativeOrAbsolute),
                    new Uri("/GarlaRel;component/Languages/fr.xaml",UriKind.RelativeOrAbsolute),
                    new Uri("/GarlaRel;component/Languages/ja.xaml",UriKind.RelativeOrAbsolute),
                   new Uri("/GarlaRel;component/Languages/pt.xaml",UriKind.RelativeOrAbsolute),
                   new Uri("/GarlaRel;component/Languages/ru.xaml",UriKind.RelativeOrAbsolute),
                new Uri("/GarlaRel;component/Languages/zhcn.xaml",UriKind.RelativeOrAbsolute),
                   new Uri("/GarlaRel;component/Languages/zhtw.xaml",UriKind.RelativeOrAbsolute)
             }
            );

            StartLoadingDialog startLoadingDialog = new StartLoadingDialog();
            startLoadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // ShowDialog blocks this handler until the loading dialog closes, so every step below
            // waits for it.
            startLoadingDialog.ShowDialog();
            DllWrapper.Weblog.WeblogManager.Instance();
            // A failure while applying the culture is only logged, so startup still reaches
            // MainWindow.Show.
            try
            {
                if (langSer != null && langSer.CurrentInfo != null && langSer.CurrentInfo.Culture != null)
                {
                    TSCommon.TSSinglePublicMemberManager.Instance().ChangedLanguage(langSer.CurrentInfo.Culture);
                }
                else
                {
                    string str = string.Format("MainWindow {0}", "langSer is null");
                    LogHelper.WriteLog(string.Empty, str);
                }
            }
            catch (Exception le)
            {
                string str = string.Format("MainWindow Exception {0}", le.Message);
                LogHelper.WriteLog(string.Empty, str);
            }

            MainWindow.Show();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Registered before base.OnStartup so the device manager is already in the container
            // when the base startup code runs.
            IoC.Set<Manager.IDeviceManager>(new Manager.DeviceManager());
            base.OnStartup(e);
            CheckWebPage();
            InitRegisterEvent();
        }

        public AppConfig InitConfig()
        {
            // Reads config/AppConfig.dat under the application base directory, then overwrites
            // Version and BuildTime, so any values the file holds for these two are replaced.
            AppConfig cfg = AppConfig.ReadFromBinaryFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "AppConfig.dat"));
            cfg.Version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            // BuildTime is the last write time of this assembly's file, formatted as a short date
            // in the current culture.
            cfg.BuildTime = System.IO.File.GetLastWriteTime(this.GetType().Assembly.Location).ToShortDateString();
            return cfg;
        }

        public void OnCheckFilesBeModified()
        {
        }

        public void OnExceptionExitMessage(Exception ex)
        {
        }

        public void OnRestart()
        {
        }

        /// <summary>
        /// Only the Buy and Register results open a link; any other value does nothing, and an
        /// exception goes only to debug output so startup continues.
        /// </summary>
        public static void CheckWebPage()
        {
            try
            {
                DllWrapper.Register.WebPage webpage = DllWrapper.Weblog.WeblogManager.Instance().CheckWebPageUrlOnStart();
                if (webpage == DllWrapper.Register.WebPage.Buy)
                {
                    TSCommon.TSSinglePublicMemberManager.Instance().JumpLink(TSCommon.ProductLinkType.OnlineBuy, string.Empty);
                }
                else if (webpage == DllWrapper.Register.WebPage.Register)
                {
                    TSCommon.TSSinglePublicMemberManager.Instance().JumpLink(TSCommon.ProductLinkType.ProductRegistration, string.Empty);
                }
            }
            catch (Exception exp)
            {
                Debug.WriteLine(exp.Message);
            }
        }

        /// <summary>
        /// Handlers are added with +=, so calling this more than once makes each action open its
        /// link more than once.
        /// </summary>
        protected void InitRegisterEvent()
        {
            RegisterHelper.Instance.BuyProductAction += () =>
            {
                IoC.Get<IGAManager>().AsynSendGAReport("BuyFrom", "RegisterPromptToBuy", "");
                TSCommon.TSSinglePublicMemberManager.Instance().JumpLink(TSCommon.ProductLinkType.BuyPopup, string.Empty);
            };
            RegisterHelper.Instance.CustomerCenterAction += () =>
            {
                TSCommon.TSSinglePublicMemberManager.Instance().JumpLink(TSCommon.ProductLinkType.CustomerCenter, string.Empty);
            };
            RegisterHelper.Instance.SupportAction += () =>
            {
                TSCommon.TSSinglePublicMemberManager.Instance().JumpLink(TSCommon.ProductLinkType.Support, string.Empty);
            };
            RegisterHelper.Instance.RegisterQueryAction += () =>
            {
                TSCommon.TSSinglePublicMemberManager.Instance().JumpLink(TSCommon.ProductLinkType.RegisterQuery, string.Empty);
            };
            // After a successful registration the guideline page opens and the analytics trial
            // state is set to true.
            RegisterHelper.Instance.RegisterSuccessNaviWebUrlAction += () =>
            {
                TSCommon.TSSinglePublicMemberManager.Instance().JumpLink(TSCommon.ProductLinkType.OperationGuideline, string.Empty);
                IoC.Get<IGAManager>().SetGATrialState(true);
            };
        }
    }
}
