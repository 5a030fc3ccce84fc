/*
 * Drives a three-step boot guide and keeps the current step in BtGuideType, which notifies the
 * view on each change and is reset to the first step whenever the view loads. The step commands
 * jump straight to a step. BackCommand moves back one step, or leaves the guide from the first
 * step by browsing back to the device-medium view. Each back action also sends an analytics report
 * and updates a per-email counter stored in the application config file.
 */
using System;
using System.Collections.Generic;
using TS.UI.Presentations;
using GarlaRel.Models;

namespace GarlaRel.ViewModel
{
    public class BootGuideViewModel : GarlaRel.ViewModels.BaseViewModel
    {
        private BootGuideType btGuideType;

        public BootGuideType BtGuideType
        {
            get { return btGuideType; }
            // The notification name is passed as a literal string, so it must stay identical to
            // the property name or bindings will not refresh.
            set { btGuideType = value; NotifyOfPropertyChange("BtGuideType"); }
        }

        public BootGuideViewModel()
        {

        }

        public override void OnViewLoaded(AppService.VVM.IView view)
        {
            // Each load restarts the guide at the first step, whatever step was shown before.
            BtGuideType = BootGuideType.BGT_ONE;
            base.OnViewLoaded(view);
        }

        public override void OnActivate()
        {
            base.OnActivate();
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
        }

        public override void OnClosing(ref bool isCancel)
        {
            base.OnClosing(ref isCancel);
        }
        /// <summary>
        /// The getter builds a new RelayCommand on every access, so the command object is not
        /// cached between bindings.
        /// </summary>
        public RelayCommand BackCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    // From step one the guide is left. Steps two and three go back one step. The
                    // last report argument is the zero-based index of the step being left.
                    switch(BtGuideType)
                    {
                        case BootGuideType.BGT_ONE:
                            {
                                this._gAManager.AsynSendGAReport("ExitGuide", "ExitBoot", "0");

                                // Navigation happens only when a view is attached, but the report
                                // above is sent either way.
                                if (_view != null)
                                    AppService.VVM.NavigationHelper.BrowseBack("/GarlaRel;component/Views/DeviceMediumView.xaml", _view.NavigationFrame);
                            }
                            break;
                        case BootGuideType.BGT_TWO:
                            {
                                this._gAManager.AsynSendGAReport("ExitGuide", "ExitBoot", "1");
                                BtGuideType = BootGuideType.BGT_ONE;
                            }
                            break;
                        case BootGuideType.BGT_THREE:
                            {
                                this._gAManager.AsynSendGAReport("ExitGuide", "ExitBoot", "2");
                                BtGuideType = BootGuideType.BGT_TWO;
                            }
                            break;
                        default:
                            break;

                    }
                    // Runs after the switch on every back action, whichever step was shown, so the
                    // counter changes even when only moving between steps.
                    try
                    {
                        Manager.AppConfigHelper ac = new Manager.AppConfigHelper("GarlaRel.exe.config");
                        int numberOfBurns = 0;
                        string szEmail = DllWrapper.Weblog.Instance().GetRegEmail();
                        // The key is scoped to the registered email as "<email>_NumberOfBurns", so
                        // each registered account keeps a separate count.
                        string burningKey = string.Format("{0}_{1}", szEmail, "NumberOfBurns");
                        string szValue = ac.ReadConfig(burningKey);
                        // A missing value starts the count at "0" without incrementing. A stored
                        // "3" is parsed, incremented and written back as "4".
                        if (string.IsNullOrEmpty(szValue))
                        {
                            numberOfBurns = 0;
                            szValue = numberOfBurns.ToString();
                        }
                        else
                        {
                            numberOfBurns = TS.Common.Helper.StringUtil.StrToInt(szValue, 0);
                            numberOfBurns++;
                            szValue = numberOfBurns.ToString();
                        }
                        // The new value is reported before it is written back, so a failing write
                        // still leaves the report sent.
                        this._gAManager.AsynSendGAReport("MirrorBownload", "NumberOfBurns", szValue);
                        ac.WriteConfig(new KeyValuePair<string, string>(burningKey, szValue));
                    }
                    catch (Exception ex)
                    {
                        // Config or lookup failures are only logged with their message, so the
                        // back action does not throw from this block.
                        string log = string.Format("BackCommand Exception: {0}", ex.Message);
                        Helper.LogHelper.WriteLog("", log);
                    }
                }, null);
            }
        }
        /// <summary>
        /// Unlike BackCommand, the step commands set the step directly and send no report.
        /// </summary>
        public RelayCommand StepOneCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    BtGuideType = BootGuideType.BGT_ONE;
                }, null);
            }
        }
        public RelayCommand StepTwoCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    BtGuideType = BootGuideType.BGT_TWO;
                }, null);
            }
        }
        public RelayCommand StepThreeCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    BtGuideType = BootGuideType.BGT_THREE;
                }, null);
            }
        }
    }
}
