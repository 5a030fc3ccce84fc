namespace GarlaRel.Views
{
    /// <summary>
    /// Page that writes the image to the chosen medium. The medium's part is picked by CurDevMType
    /// through BurnISOTemplateSelector.
    /// </summary>
    public partial class BurnISOView : BaseView
    {
        public BurnISOView()
        {
            InitializeComponent();
        }
    }
}
