/*
 * Declares the query that splits detected drives into USB and optical-disc lists.
 */
using IMAPI2.Interop;
using GarlaRel.Models;
using System.Collections.Generic;

namespace GarlaRel.Manager
{
    public interface IDeviceManager
    {
        void GetDriveInfo(out List<DeviceInfo> outUSBInfos, out List<DeviceInfo> outCDInfos);
    }
}
