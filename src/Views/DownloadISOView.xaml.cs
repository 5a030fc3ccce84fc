namespace GarlaRel.Views
{
    /// <summary>
    /// Page that downloads the chosen image. The progress part is picked by DlStatus through
    /// DownloadISOTemplateSelector.
    /// </summary>
    public partial class DownloadISOView : BaseView
    {
        public DownloadISOView()
        {
            InitializeComponent();
        }
    }
}
