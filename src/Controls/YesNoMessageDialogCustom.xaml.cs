using GarlaRel.Dialogs;
using System.Windows;

namespace GarlaRel.Controls
{
    /// <summary>
    /// Modal question with two buttons.
    /// </summary>
    public partial class YesNoMessageDialogCustom : BaseWindow
    {
        /// <summary>
        /// Stays None unless a button handler sets it, so closing the window any other way makes
        /// ShowMessage return None.
        /// </summary>
        private TS.UI.Controls.MessageBoxResult result = TS.UI.Controls.MessageBoxResult.None;

        public YesNoMessageDialogCustom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns Yes or No for the button pressed, None when the dialog is closed otherwise.
        /// </summary>
        public static TS.UI.Controls.MessageBoxResult ShowMessage(string message, string title, string yes, string no, MessageBoxImage image, Window owner)
        {
            YesNoMessageDialogCustom dialog = new YesNoMessageDialogCustom();
            dialog.tb_message.Text = message;
            // A null or empty caption falls back to the English word.
            dialog.btn_yes.Content = string.IsNullOrEmpty(yes) ? "Yes" : yes;
            dialog.btn_no.Content = string.IsNullOrEmpty(no) ? "No" : no;
            OkMessageDialogCustom.Prepare(dialog, dialog.img_icon, title, image, owner);
            // ShowDialog blocks until the window closes, so result is final when it is read below.
            dialog.ShowDialog();
            return dialog.result;
        }

        private void Btn_Yes_Click(object sender, RoutedEventArgs e)
        {
            result = TS.UI.Controls.MessageBoxResult.Yes;
            this.Close();
        }

        private void Btn_No_Click(object sender, RoutedEventArgs e)
        {
            result = TS.UI.Controls.MessageBoxResult.No;
            this.Close();
        }
    }
}
