using System.Windows.Controls;

namespace GarlaRel.Views
{
    /// <summary>
    /// The main window's content: the menu and the frame the pages are shown in. The pages find
    /// the frame as their NavigationFrame by walking up the visual tree.
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Asks the page shown in the frame whether the window may close. Returns true to keep
        /// the window open.
        /// </summary>
        public bool OnWindowClosing()
        {
            bool isCancel = false;
            AppService.VVM.BaseView view = PART_MainFrame.Content as AppService.VVM.BaseView;
            if (view != null)
            {
                view.OnClosing(ref isCancel);
            }
            return isCancel;
        }
    }
}
