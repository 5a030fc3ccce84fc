using System.ComponentModel;

namespace GarlaRel.Models
{
    /// <summary>
    /// A partition scheme offered for the USB stick. The name is rewritten on a language change,
    /// so it notifies the views bound to it.
    /// </summary>
    public class PartitionTypeInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private TargetPartitionType _targetPartitionType = TargetPartitionType.TPT_UNKNOWN;
        public TargetPartitionType targetPartitionType
        {
            get { return _targetPartitionType; }
            set
            {
                _targetPartitionType = value;
                OnPropertyChanged("targetPartitionType");
            }
        }

        private string _partitionTypeName = string.Empty;
        public string partitionTypeName
        {
            get { return _partitionTypeName; }
            set
            {
                _partitionTypeName = value;
                OnPropertyChanged("partitionTypeName");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
