using GarlaRel.Dialogs;
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GarlaRel.Controls
{
    /// <summary>
    /// Modal message box with a single button.
    /// </summary>
    public partial class OkMessageDialogCustom : BaseWindow
    {
        public OkMessageDialogCustom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the message modally, centred on owner when it is given and shown. Closing the
        /// dialog any way counts as OK.
        /// </summary>
        public static TS.UI.Controls.MessageBoxResult ShowMessage(string message, string title, string button, MessageBoxImage image, Window owner)
        {
            OkMessageDialogCustom dialog = new OkMessageDialogCustom();
            dialog.tb_message.Text = message;
            dialog.btn_ok.Content = string.IsNullOrEmpty(button) ? "OK" : button;
            Prepare(dialog, dialog.img_icon, title, image, owner);
            dialog.ShowDialog();
            return TS.UI.Controls.MessageBoxResult.OK;
        }

        /// <summary>
        /// Title (the program name when empty), icon and owner, shared with YesNoMessageDialogCustom.
        /// An owner that has not been shown yet cannot own a window and is left out.
        /// </summary>
        internal static void Prepare(Window dialog, System.Windows.Controls.Image icon, string title, MessageBoxImage image, Window owner)
        {
            if (string.IsNullOrEmpty(title) && AppService.TSApplication.appConfig != null)
            {
                title = AppService.TSApplication.appConfig.Name;
            }
            dialog.Title = title ?? string.Empty;

            icon.Source = GetIconSource(image);
            icon.Visibility = icon.Source == null ? Visibility.Collapsed : Visibility.Visible;

            if (owner != null && owner != dialog && new WindowInteropHelper(owner).Handle != IntPtr.Zero)
            {
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        private static ImageSource GetIconSource(MessageBoxImage image)
        {
            System.Drawing.Icon icon = null;
            switch (image)
            {
                case MessageBoxImage.Hand:
                    icon = System.Drawing.SystemIcons.Error;
                    break;
                case MessageBoxImage.Question:
                    icon = System.Drawing.SystemIcons.Question;
                    break;
                case MessageBoxImage.Exclamation:
                    icon = System.Drawing.SystemIcons.Warning;
                    break;
                case MessageBoxImage.Asterisk:
                    icon = System.Drawing.SystemIcons.Information;
                    break;
            }
            if (icon == null)
            {
                return null;
            }
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        private void Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
