/*
 * Maps a DeviceMediumType to Visibility: DM_DISK collapses the element, while DM_CD_AND_DVD and
 * every other enum value show it. Null input, or a value that cannot be cast to the enum, leaves
 * it Collapsed, with the cast failure logged. For the disk case this is the opposite of
 * DeviceMediumType2boolConverter.
 */
using GarlaRel.Models;
using System;
using System.Windows;
using System.Windows.Data;
using TS.Common.Enums;
using TS.Common.Helper;

namespace GarlaRel.Converter
{
    class DeviceMediumType2VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Collapsed is the fallback, so a null value hides the element even though unknown
            // enum values show it.
            Visibility visibility = Visibility.Collapsed;
            if (value != null)
            {
                try
                {
                    DeviceMediumType dmType = (DeviceMediumType)value;
                    if (DeviceMediumType.DM_DISK == dmType)
                    {
                        visibility = Visibility.Collapsed;
                    }
                    else if (DeviceMediumType.DM_CD_AND_DVD == dmType)
                    {
                        visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Enum values beyond the two named media are treated like CD/DVD.
                        visibility = Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {
                    string strLog = string.Format("DeviceMediumType2VisibilityConverter {0}", ex.ToString());
                    TS.Common.Helper.LogHelper.WriteLog(TS.Common.Enums.LogType.TS, strLog);
                }
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
