/*
 * Hosts the application's main window and keeps its registration flag in step with the licensing
 * service and analytics. The constructor binds the window to itself and sets up site-dependent
 * visibility and sleep prevention. Loaded then subscribes to crash events and checks registration,
 * and Closed undoes both and sends a close report. IsRegister is written from three places: the
 * initial check, the Weblog validity event and the "UnregisterMessage" messenger broadcast.
 */
using AppService;
using AppService.Component;
using AppService.Core;
using CommonRegister;
using DllWrapper;
using DllWrapper.Register;
using log4net;
using GarlaRel.Controls;
using GarlaRel.Dialogs;
using GarlaRel.Helper;
using GarlaRel.Models;
using GarlaRel.Views;
using System;
using System.Text;
using System.Windows;
using TS.UI.Win32;
using System.ComponentModel;
using Downloader;
using System.Windows.Threading;
using System.Threading;
using DllWrapper.LogService;
using AppService.Messenger;
using LogManager = DllWrapper.LogService.LogManager;


namespace GarlaRel
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        ILog logger = LogManager.GetLog4logger("MainWindow");

        protected IGAManager _gAManager;
        /// <summary>
        /// Observable registration flag read by bindings. It starts false and is set true only by a
        /// successful registration check or a valid-code result.
        /// </summary>
        private NotifyData<bool> isRegister = new NotifyData<bool>(false);
        public NotifyData<bool> IsRegister { get { return this.isRegister; } set { this.isRegister = value; } }
        /// <summary>
        /// Starts collapsed; the constructor overwrites it from the configured site.
        /// </summary>
        NotifyData<Visibility> isChinaSite = new NotifyData<Visibility>(Visibility.Collapsed);
        public NotifyData<Visibility> IsChinaSite { get { return isChinaSite; } set { isChinaSite = value; } }
        private NotifyData<bool> isISOPathSetEnable = new NotifyData<bool>(true);
        public NotifyData<bool> IsISOPathSetEnable { get { return isISOPathSetEnable; } set { this.isISOPathSetEnable = value; } }


        public MainWindow()
        {
            try
            {
                this.InitializeComponent();
                // Binding to the window itself lets the XAML reach IsRegister, IsChinaSite and
                // IsISOPathSetEnable directly.
                DataContext = this;
                // The boolean payload is ignored, so any message on this token marks the app
                // unregistered.
                Messenger.Default.Register<Boolean>(this, "UnregisterMessage", (b) =>
                {
                    this.IsRegister.Value = false;
                });

                // Lowercasing the site makes the match case-insensitive: "TS-CH" collapses the
                // element, and any other site shows it.
                if (TSApplication.appConfig.Site.ToLower() == "ts-ch")
                    this.IsChinaSite.Value = Visibility.Collapsed;
                else
                    this.IsChinaSite.Value = Visibility.Visible;

                // Stays in effect until ModernWindow_Closed restores sleep.
                SystemSleepManagement.PreventSleep(true);
            }
            catch (Exception ex)
            {
                // Any failure in setup is logged and swallowed, so construction still completes.
                logger.Info("result====>" + ex.ToString());
            }

            // Placed outside the try, so the analytics manager is resolved even when setup above
            // threw.
            _gAManager = IoC.Get<IGAManager>();
        }

        private void ModernWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed here and removed in ModernWindow_Closed, so the crash dialog is tied to
            // the window's lifetime.
            IoC.Get<IBugSplat>().HappendBugSplateEvent += BugSplat_HappendBugSplateEvent;
            CheckRegisterCodeState();
        }

        private void ModernWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The main view decides: a true return keeps the window open.
            e.Cancel = PART_MainView.OnWindowClosing();
        }

        private void ModernWindow_Closed(object sender, EventArgs e)
        {
            if (_gAManager != null)
            {
                _gAManager.AsynSendGAReport("CrashRate", "Close", "");
                // Blocks for 300 ms so the asynchronous close report has time to go out before
                // shutdown continues.
                Thread.Sleep(300);
            }
            
            IoC.Get<IBugSplat>().HappendBugSplateEvent -= BugSplat_HappendBugSplateEvent;
            SystemSleepManagement.ResotreSleep();
        }

        #region - register -
        /// <summary>
        /// Throws InvalidCastException if attached to anything other than a Run.
        /// </summary>
        private void AppName_Loaded(object sender, RoutedEventArgs e)
        {
            ((System.Windows.Documents.Run)sender).Text = "GarlaRel";
        }
        private void CheckRegisterCodeState()
        {
            // Removing before adding leaves exactly one subscription when this runs more than
            // once.
            Weblog.Instance().CheckRegisterValidEvent -= MainWindow_CheckRegisterValidEvent;
            Weblog.Instance().CheckRegisterValidEvent += MainWindow_CheckRegisterValidEvent;

            // When not registered, IsRegister keeps its current value rather than being forced to
            // false.
            if (Weblog.Instance().IsRegsitered())
            {
                this.IsRegister.Value = true;

                ILanguageService lan = AppService.Core.IoC.Get<ILanguageService>();
                //staet auto check
                CommonRegister.RegisterHelper.Instance.AutoCheckRegisterState(lan.CurrentInfo.Culture, AppService.TSApplication.appConfig.Name, this);
            }

            // Runs in both branches, so analytics always receives the trial state after the check.
            _gAManager.SetGATrialState(IsRegister.Value);
        }
        private void MainWindow_CheckRegisterValidEvent(object sender, RegisterResult state)
        {
            //Remain silence in other states.
            this.IsRegister.Value = false;
            // Example: ExpiredRegisterCode leaves IsRegister false, reports a trial state of false
            // and sends "RegisteredOverdue". Only ValidRegisterCode sets the flag back to true
            // before reporting.
            switch (state)
            {
                case RegisterResult.ValidRegisterCode:
                    this.IsRegister.Value = true;
                    _gAManager.SetGATrialState(IsRegister.Value);
                    _gAManager.AsynSendGAReport("RegisteredCode", "RegisteredSuccess", "");
                    break;
                case RegisterResult.InvalidRegisterCode:
                    _gAManager.SetGATrialState(IsRegister.Value);
                    _gAManager.AsynSendGAReport("RegisteredCode", "InvalidRegistrationCode", "");
                    break;
                case RegisterResult.InvalidMail:
                    _gAManager.SetGATrialState(IsRegister.Value);
                    _gAManager.AsynSendGAReport("RegisteredCode", "InvalidMailbox", "");
                    break;
                case RegisterResult.ExpiredRegisterCode:
                    _gAManager.SetGATrialState(IsRegister.Value);
                    _gAManager.AsynSendGAReport("RegisteredCode", "RegisteredOverdue", "");
                    break;
                case RegisterResult.ExceedPC:
                    _gAManager.SetGATrialState(IsRegister.Value);
                    _gAManager.AsynSendGAReport("RegisteredCode", "OverlimitPC", "");
                    break;
                case RegisterResult.BlacklistCode:
                    _gAManager.SetGATrialState(IsRegister.Value);
                    _gAManager.AsynSendGAReport("RegisteredCode", "Blacklist", "");
                    break;
                case RegisterResult.InvalidRequestRegisterCode:
                    _gAManager.SetGATrialState(IsRegister.Value);
                    _gAManager.AsynSendGAReport("RegisteredCode", "NoOrder", "");
                    break;
            }
        }
        #endregion

        #region BugSplat
        private void BugSplat_HappendBugSplateEvent(object sender, EventArgs e)
        {
            // The first text is used as a format string with an empty argument, then joined to the
            // second text with a newline.
            string question = string.Format(Components.LanSer.GetString("bug_splat_dialog_tip1", this), "");
            string tip = Components.LanSer.GetString("bug_splat_dialog_tip2", this);
            string tips = question + "\n" + tip;
            // Shown through the UI-thread helper, owned by the application's main window, with a
            // single localized yes button.
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                OkMessageDialogCustom.ShowMessage(tips, "", Components.LanSer.GetString("btn_yes", this), MessageBoxImage.Exclamation, Application.Current.MainWindow);
            });
        }
        #endregion
    }
}
