/*
 * Code-behind for a dialog with a register button and a buy button. Register closes the dialog and
 * then runs the shared menu register command. Buy sends a report through the GA manager and then
 * runs the menu buy command, while the dialog stays open.
 */
using AppService.Component;
using GarlaRel.Helper;
using System;
using System.Windows;
using System.Windows.Controls;
using TS.UI.Controls;

namespace GarlaRel.Dialogs
{
    /// <summary>
    /// RegisterLimitDialog.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterLimitDialog : BaseWindow
    {
        protected AppService.Component.IGAManager _gAManager;
        private AppService.Component.ILanguageService lanService;

        public RegisterLimitDialog()
        {
            InitializeComponent();
            lanService = AppService.Core.IoC.Get<AppService.Component.ILanguageService>();
        }

        private void Btn_Register_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            MenuCommands.MenuRegisterCommand.Execute(null);
        }

        private void Btn_Buy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from the report is caught and only its message is logged, so the
                // buy command below still runs.
                _gAManager.AsynSendGAReport("BuyFrom", "BurntoBuy", "");
            }
            catch (Exception ex)
            {
                string strLog = string.Format("Btn_Buy_Click, BuuntoBuy: {0}", ex.Message);
                LogHelper.WriteLog("", strLog);
            }
            MenuCommands.MenuBuyCommand.Execute(null);
        }
    }
}
