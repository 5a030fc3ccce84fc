/*
 * Checks whether the bound DeviceMediumType equals the medium named by the converter parameter:
 * "UDiskMedium" matches DM_DISK and "CdAndDvdMedium" matches DM_CD_AND_DVD. Other enum values and
 * other parameter strings give false. ConvertBack throws, so only one-way use works.
 */
using GarlaRel.Models;
using System;
using System.Windows;
using System.Windows.Data;
using TS.Common.Enums;
using TS.Common.Helper;

namespace GarlaRel.Converter
{
    class DeviceMediumType2CheckConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is also the result when value or parameter is null or when the enum cast
            // throws, the exception being logged.
            bool bResult = false;
            if (value != null && parameter != null)
            {
                try
                {
                    DeviceMediumType tagType = (DeviceMediumType)value;
                    // A non-string parameter becomes null here and so matches neither name.
                    string strParameter = parameter as string;
                    if ("UDiskMedium" == strParameter && DeviceMediumType.DM_DISK == tagType)
                    {
                        bResult = true;
                    }
                    else if ("CdAndDvdMedium" == strParameter && DeviceMediumType.DM_CD_AND_DVD == tagType)
                    {
                        bResult = true;
                    }
                }
                catch (Exception ex)
                {
                    string strLog = string.Format("DeviceMediumType2CheckConverter {0}", ex.ToString());
                    TS.Common.Helper.LogHelper.WriteLog(TS.Common.Enums.LogType.TS, strLog);
                }
            }
            return bResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
