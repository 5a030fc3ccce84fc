/*
 * Splash window whose LoadingTime control, once loaded, is stepped from 1 to 100 by a background
 * task every 20 ms, about two seconds in all. After that the window closes itself on the UI
 * thread.
 */
using AppService.Core;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TS.UI.Controls;

namespace GarlaRel.Dialogs
{
    /// <summary>
    /// StartLoadingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class StartLoadingDialog : ModernWindow
    {
        public StartLoadingDialog()
        {
            InitializeComponent();
        }

        private void ModernWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }
        //加载完成再关闭
        private void LoadingTime_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                for (int i = 1; i <= 100; i++)
                {
                    // Invoke blocks until the UI thread has set Value, so the shared loop variable
                    // i is read before it changes.
                    LoadingTime.Dispatcher.Invoke(() => { return LoadingTime.Value = i; });

                    Thread.Sleep(20);
                }

            }).ContinueWith((p) =>
            {
                Execute.OnUIThread(() =>
                {
                    this.Close();
                });
            });
        }
    }
}
