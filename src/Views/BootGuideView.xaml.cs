namespace GarlaRel.Views
{
    /// <summary>
    /// Page with the three steps of boot instructions. The step's part is picked by BtGuideType
    /// through BootGuideTemplateSelector.
    /// </summary>
    public partial class BootGuideView : BaseView
    {
        public BootGuideView()
        {
            InitializeComponent();
        }
    }
}
