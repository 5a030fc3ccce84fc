using System.Windows.Controls;
using GarlaRel.Models;
using GarlaRel.ViewModel;

namespace GarlaRel.Views
{
    /// <summary>
    /// Page where the medium, the drive and the partition scheme are chosen. The pickers show the
    /// view model's selections one way; a choice the user makes is passed back through
    /// SwitchDeviceInfo and SwitchPartitionType.
    /// </summary>
    public partial class DeviceMediumView : BaseView
    {
        public DeviceMediumView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both drive pickers share this handler. Only a choice made in the picker on show is
        /// passed on: SwitchDeviceInfo applies the drive to the list of the current medium, so the
        /// selection changes caused by refreshing the lists or by the view model itself must not
        /// come back, least of all from the hidden picker.
        /// </summary>
        private void DeviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            DeviceMediumViewModel vm = ViewModel as DeviceMediumViewModel;
            if (combo == null || vm == null || !IsUserSelection(combo))
            {
                return;
            }

            vm.SwitchDeviceInfo(combo.SelectedItem as DeviceInfo);
        }

        private void PartitionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            DeviceMediumViewModel vm = ViewModel as DeviceMediumViewModel;
            if (combo == null || vm == null || !IsUserSelection(combo))
            {
                return;
            }

            vm.SwitchPartitionType(combo.SelectedItem as PartitionTypeInfo);
        }

        /// <summary>
        /// A selection counts as the user's when the picker is on show and has its drop-down open
        /// or the keyboard focus.
        /// </summary>
        private static bool IsUserSelection(ComboBox combo)
        {
            return combo.IsVisible && (combo.IsDropDownOpen || combo.IsKeyboardFocusWithin);
        }
    }
}
