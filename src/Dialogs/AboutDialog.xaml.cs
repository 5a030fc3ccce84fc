using AppService;
using System.Windows;

namespace GarlaRel.Dialogs
{
    /// <summary>
    /// Shows the program's name, version and build time.
    /// </summary>
    public partial class AboutDialog : BaseWindow
    {
        public AboutDialog()
        {
            InitializeComponent();
            AppConfig appConfig = TSApplication.appConfig;
            // Without a loaded config, the fields keep whatever the XAML gives them.
            if (appConfig != null)
            {
                tb_name.Text = appConfig.Name;
                // A missing version shows as empty text.
                run_version.Text = appConfig.Version != null ? appConfig.Version.ToString() : string.Empty;
                run_build_time.Text = appConfig.BuildTime;
            }
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
