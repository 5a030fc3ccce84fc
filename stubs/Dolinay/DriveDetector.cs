// Plain stand-in for the outside Dolinay library (drive arrival and removal notices from the
// device). It listens to no device, so its events are never raised.
using System;

namespace Dolinay
{
    public delegate void DriveDetectorEventHandler(object sender, DriveDetectorEventArgs e);

    public class DriveDetectorEventArgs : EventArgs
    {
        /// <summary>The drive's root, such as "E:\".</summary>
        public string Drive { get; set; }
    }

    public class DriveDetector
    {
        public event DriveDetectorEventHandler DeviceArrived;
        public event DriveDetectorEventHandler DeviceRemoved;
        public event DriveDetectorEventHandler QueryRemove;
    }
}
