/*
 * Reduces a DeviceMediumType to a bool that is true only for DM_DISK. DM_CD_AND_DVD, any other
 * enum value, null, and values that fail the cast all give false. Cast failures are logged, and
 * ConvertBack throws.
 */
using GarlaRel.Models;
using System;
using System.Windows;
using System.Windows.Data;
using TS.Common.Enums;
using TS.Common.Helper;

namespace GarlaRel.Converter
{
    class DeviceMediumType2boolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isShow = false;
            if (value != null)
            {
                try
                {
                    // A boxed value of another type throws here; the catch logs it and false is
                    // returned.
                    DeviceMediumType dmType = (DeviceMediumType)value;
                    if (DeviceMediumType.DM_DISK == dmType)
                    {
                        isShow = true;
                    }
                    else if (DeviceMediumType.DM_CD_AND_DVD == dmType)
                    {
                        isShow = false;
                    }
                    else
                    {
                        // Any enum value other than the two named media falls through to false,
                        // like CD/DVD.
                        isShow = false;
                    }
                }
                catch (Exception ex)
                {
                    string strLog = string.Format("DeviceMediumType2boolConverter {0}", ex.ToString());
                    TS.Common.Helper.LogHelper.WriteLog(TS.Common.Enums.LogType.TS, strLog);
                }
            }
            return isShow;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
